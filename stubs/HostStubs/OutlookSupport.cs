// Stand-ins for the Outlook (MAPI) and Outlook Express libraries, which this machine lacks. No MAPI
// session or Outlook Express session is ever open here.
namespace SMOutlookSupport
{
    public static class OutlookMessageCache
    {
        public static void CloseMAPI()
        {
        }
    }
}

namespace SMOESupport
{
    public class OEManager
    {
        /// <summary>The open Outlook Express session; null while none is open.</summary>
        public static OEManager SharedManager()
        {
            return null;
        }

        public void Disconnect()
        {
        }
    }
}
