/*
 * Builds one LightInject container in a static constructor and serves it through static lookups,
 * so each registered interface resolves to a single shared instance. The constructor registers
 * each service as a singleton. Some registrations use factory delegates so that several interfaces
 * lead to one object. It then scans the executing assembly for request and response handler types.
 * Registration runs once, on first use of the class, before any Get or GetAll call. Get resolves
 * one service by interface and optional name, and GetAll returns every registration for an
 * interface.
 */
using AuraPlugin.Types.Cls.sdk_classes;
using AuraPlugin.Types.Interfaces;
using LightInject;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace AuraPlugin.Helper
{
    public class ObjectFactory
    {
        static ServiceContainer serviceContainer;

        static ObjectFactory()
        {
            serviceContainer = new ServiceContainer();

            serviceContainer.RegisterSingleton<ISettingsHandler, SettingsHandler>();
            serviceContainer.RegisterSingleton<IAppSettingReader, AppSettingReader>();
            serviceContainer.RegisterSingleton<IRuntimeData, RuntimeData>();

            serviceContainer.RegisterSingleton<IAuraLogger, AuraLogger>();
            // Resolves the logger singleton and casts it, so log-file operations and logging reach
            // the same object.
            serviceContainer.RegisterSingleton<IAuraLogOperation>(sf => sf.GetInstance<IAuraLogger>() as IAuraLogOperation);
            serviceContainer.RegisterSingleton<IAppStatus, AppStatus>();

            serviceContainer.RegisterSingleton<IRequestHandler, SocketHandling.RequestTypeHandlers.RequestHandler>();

            serviceContainer.RegisterSingleton<IWebSocketServer, SocketHandling.WebSocketServer>();
            serviceContainer.RegisterSingleton<ITrayApp, TrayApp>();
            serviceContainer.RegisterSingleton<IUIThreadExecutor, UIThreadExecutor>();

            serviceContainer.RegisterSingleton<ISdkWrapper, SocketHandling.SdkWrapper>();
            // Each SDK feature interface from here through ISdkContactService resolves to the one
            // ISdkWrapper singleton, so all seven share the wrapper's state.
            serviceContainer.RegisterSingleton<ISdkBaseOperations>(sf => sf.GetInstance<ISdkWrapper>());
            serviceContainer.RegisterSingleton<ISdkLoginFeature>(sf => sf.GetInstance<ISdkWrapper>());
            serviceContainer.RegisterSingleton<ISdkVoicemailFeature>(sf => sf.GetInstance<ISdkWrapper>());
            serviceContainer.RegisterSingleton<ISdkMediaFeature>(sf => sf.GetInstance<ISdkWrapper>());
            serviceContainer.RegisterSingleton<ISdkCallFeature>(sf => sf.GetInstance<ISdkWrapper>());
            serviceContainer.RegisterSingleton<ISdkCallServices>(sf => sf.GetInstance<ISdkWrapper>());
            serviceContainer.RegisterSingleton<ISdkContactService>(sf => sf.GetInstance<ISdkWrapper>());
            serviceContainer.RegisterSingleton<IAppCallManager, AppCallManager>();
            RegisterHandlers();
        }

        private static void RegisterHandlers()
        {
            var reqHandlerInterface = typeof(IRequestTypeHandler);
            // The IsInterface check drops the handler interface itself, which IsAssignableFrom
            // also matches.
            var reqHandlers = Assembly.GetExecutingAssembly().GetTypes()
            .Where(t => reqHandlerInterface.IsAssignableFrom(t) && !t.IsInterface)
            .ToList();

            // Each handler is registered under its full type name, which keeps names unique: Get
            // with that name picks one handler, and GetAll returns them all.
            reqHandlers.ForEach(t => serviceContainer.RegisterSingleton(reqHandlerInterface, t, t.FullName));

            var outHandlerInterface = typeof(IResponseTypeHandler);
            var outHandlers = Assembly.GetExecutingAssembly().GetTypes()
            .Where(t => outHandlerInterface.IsAssignableFrom(t) && !t.IsInterface)
            .ToList();
            outHandlers.ForEach(t => serviceContainer.RegisterSingleton(outHandlerInterface, t, t.FullName));
        }

        /// <summary>
        /// A null or empty name falls back to the unnamed registration, while a non-empty name
        /// selects a named one, such as a handler's full type name.
        /// </summary>
        public static T Get<T>(string? serviceName = null)
        {
            if (!string.IsNullOrEmpty(serviceName))
            {
                return serviceContainer.GetInstance<T>(serviceName);
            }
            return serviceContainer.GetInstance<T>();
        }
        public static IEnumerable<T> GetAll<T>()
        {
            return serviceContainer.GetAllInstances<T>();
        }

    }
}
