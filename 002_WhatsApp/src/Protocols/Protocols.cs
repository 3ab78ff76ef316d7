using System;

namespace WhatsApp.Protocols
{
    /// <summary>
    /// The messages the module sends its host over Messenger.Default; the host registers for each
    /// token below.
    /// </summary>
    public static class Protocols
    {
        /// <summary>Analytics event: a Tuple&lt;string, string, string&gt; of category, action and label.</summary>
        public const string RequestGAToken = "RequestGA";

        /// <summary>Licence check: an Action&lt;bool&gt; the host calls at once with whether the product is registered.</summary>
        public const string ShowRegisterLimitDialogToken = "ShowRegisterLimitDialog";

        /// <summary>A bool: whether the host's Home button is enabled.</summary>
        public const string ChangeHomeButtonEnableToken = "ChangeHomeButtonEnable";

        /// <summary>A string: the key of the support page the host opens.</summary>
        public const string RequestSupportURLToken = "RequestSupportURL";

        /// <summary>Sent by the host's Home button: an Action&lt;bool&gt; the page answers with whether it may leave.</summary>
        public const string HomeConfirmReqToken = "HomeConfirmReq";

        public static void SendRequestGA(string category, string action, string label)
        {
            Messenger.Messenger.Default.Send(Tuple.Create(category, action, label), RequestGAToken);
        }

        public static void SendShowRegisterLimitDialogMessage(Action<bool> callback)
        {
            Messenger.Messenger.Default.Send(callback, ShowRegisterLimitDialogToken);
        }

        public static void SendChangeHomeButtonEnableMessage(bool enable)
        {
            Messenger.Messenger.Default.Send(enable, ChangeHomeButtonEnableToken);
        }

        public static void SendRequestSupportURL(string urlKey)
        {
            Messenger.Messenger.Default.Send(urlKey, RequestSupportURLToken);
        }
    }
}
