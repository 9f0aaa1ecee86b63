/*
 * Assertion and copy helpers shared by the tests: two wrap an action and fail the test depending
 * on whether it throws, and two use a Newtonsoft JSON round trip to copy an object or convert it
 * to another type.
 */
using System;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Newtonsoft.Json;

namespace AuraPlugin.UT.Helper
{
    public static class TestUtility
    {
        public static void HaveException(Action action)
        {
            try
            {
                action.Invoke();
            }

            catch (Exception)
            {
                return;
            }

            // Assert.Fail sits after the try block because its own failure exception would
            // otherwise be caught and swallowed by the catch-all.
            Assert.Fail("Failed, should throw exception but haven't got any excpetion");

        }


        public static void DoesntHaveException(Action action)
        {
            try
            {
                action.Invoke();
            }
            catch (Exception ex)
            {
                Assert.Fail($"Failed, shouldn't throw exception but got: [{ex.GetType()}]");

            }

        }

        public static T ConvertObjectToTypeAgain<T>(T obj, Action<T> action = null)
        {

            string json = JsonConvert.SerializeObject(obj);
            // The copy is a new instance, so the optional action edits the copy and leaves obj
            // unchanged; only members that serialize to JSON carry over.
            T copy = JsonConvert.DeserializeObject<T>(json);

            if (action != null)
            {
                action(copy);
            }

            return copy;
        }

        public static T ConvertDynamicToType<T>(Object obj)
        {

            string json = JsonConvert.SerializeObject(obj);
            return JsonConvert.DeserializeObject<T>(json);
        }

    }
}
