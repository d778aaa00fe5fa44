/*
 * Typed wrapper over the phone application service's State dictionary, a store that every caller
 * shares.
 */
using System;
using Microsoft.Phone.Shell;

namespace NorthernLights
{
    public class StateVariables
    {
        static PhoneApplicationService appService = PhoneApplicationService.Current;

        public static void Set<T>(string name, T value)
        {
            appService.State[name] = value;
        }

        public static T Get<T>(String name)
        {
            // A missing key and a stored value that fails the cast both yield default(T), for
            // example 0 for Get<int>.
            T result = default(T);

            try
            {
                if (appService.State.ContainsKey(name))
                {
                    result = (T)appService.State[name];
                }
            }
            catch
            { }

            return result;
        }
    }
}
