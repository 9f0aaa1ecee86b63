using System;
using System.Collections.Generic;

namespace SharedSoftphoneInfo
{
    /// <summary>
    /// Dictionary-based shared data storage (1 instance per client)
    /// </summary>
    public class SerializedSharedData
    {
        /// <summary>
        /// Local unique session Id
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Keep track of the number of peers asking for the instance
        /// One client can open the file multiple time (Session->DlTapiService, TiAddIn, etc...)
        /// </summary>
        public int ReferenceCount { get; set; }

        /// <summary>
        /// Flat, key->value based, user defined data storage
        /// </summary>
        public Dictionary<string, string> Values { get; set; }

        /// <summary>
        /// Client data instance
        /// </summary>
        public SerializedSharedData()
        {
            // Values starts empty, never null, so Clone and the property getters can use it
            // directly.
            Values = new Dictionary<string, string>();
        }

        /// <summary>
        /// Instance equality if Id match
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            bool retVal = false;

            // An exact type match, rather than a type test, keeps Equals symmetric with
            // subclasses. After this check the as cast cannot return null.
            if (obj != null && this.GetType() == obj.GetType())
            {
                retVal = (obj as SerializedSharedData).Id.Equals(this.Id);
            }
            return retVal;
        }

        /// <summary>
        /// Map directly to the underlying session Id
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // The hash uses only Id, which matches Equals. Changing Values or ReferenceCount keeps
            // hashed lookups valid; changing Id does not.
            return this.Id.GetHashCode();
        }

        #region Utility functions
        /// <summary>
        /// Create a clone of the instance.
        /// This is useful to cache data locally between each action.
        /// This class uses a key->value dictionary which is obviously slower than a static class.
        /// Instead of trying to use static classes (we don't know the property names until the server loads) this class is used and we cache 
        /// the dictionary at any time if the information needs to be visible to the calling client/application
        /// </summary>
        /// <param name="from"></param>
        /// <returns></returns>
        public static SerializedSharedData Clone(SerializedSharedData from)
        {
            SerializedSharedData to = new SerializedSharedData();
            to.Id = from.Id;
            to.ReferenceCount = from.ReferenceCount;
            // Entries are copied into the clone's own dictionary, so later edits to either Values
            // never show in the other. Strings are immutable, so sharing the values is enough. A
            // null argument throws.
            foreach (KeyValuePair<string, string> pair in from.Values)
            {
                to.Values[pair.Key] = pair.Value;
            }
            return to;
        }
        #endregion
    }
}
