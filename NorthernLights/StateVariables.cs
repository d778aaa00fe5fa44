using System;
using Microsoft.Phone.Shell;
using System.IO.IsolatedStorage;

namespace NorthernLights
{
    public class StateVariables
    {
        /// <summary>
        /// Captured once when the class is first used, so later calls all share this service's
        /// state.
        /// </summary>
        static PhoneApplicationService appService = PhoneApplicationService.Current;
        static bool checkIsSerializable = true;

        /// <summary>
        /// Check if objects are serializable. (default is 'true')
        /// </summary>
        public static bool CheckIsSerializable
        {
            get { return checkIsSerializable; }
            set { checkIsSerializable = value; }
        }

        /// <summary>
        /// Store an item in the application state.
        /// </summary>
        /// <param name="name">Setting name</param>
        /// <param name="value">Setting value</param>
        public static void Set<T>(string name, T value)
        {
            if (CheckIsSerializable)
            {
                // The serialized result is discarded; the call only proves the value serializes,
                // since state that cannot be serialized would be lost when the app is suspended.
                try { Serializer.WriteFromObject<T>(value); }
                catch { throw new Exception("Unable to serialize object. Set 'CheckIsSerializable' to false to prevent this check."); }
            }

            // An existing entry under the same name is overwritten.
            appService.State[name] = value;
        }
        /// <summary>
        /// Get an item from the application state.
        /// </summary>
        /// <param name="name">Setting name</param>
        public static T Get<T>(string name)
        {
            // A missing name or a stored value that cannot be cast to T both yield default(T); the
            // empty catch swallows the cast failure.
            var result = default(T);
            try
            {
                if (appService.State.ContainsKey(name))
                {
                    result = (T)appService.State[name];
                }
            }
            catch
            {

            }
            return result;
        }
    }
}
