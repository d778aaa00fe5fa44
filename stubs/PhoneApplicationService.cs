// Stand-in for the Windows Phone platform's application service: only the members the parts call.
using System.Collections.Generic;

namespace Microsoft.Phone.Shell
{
    public class PhoneApplicationService
    {
        public static PhoneApplicationService Current { get; } = new PhoneApplicationService();

        /// <summary>
        /// Per-session state of the app.
        /// </summary>
        public IDictionary<string, object> State { get; } = new Dictionary<string, object>();
    }
}
