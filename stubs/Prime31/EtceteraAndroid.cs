// Stand-in for Prime31's Etcetera plugin for Android (EtceteraAndroid): the e-mail composer logs the mail and the attachment's path.
using UnityEngine;

public static class EtceteraAndroid
{
    public static void showEmailComposer(string toAddress, string subject, string text, bool isHTML, string attachmentFilePath = null)
    {
        Debug.Log("[Prime31 Etcetera stand-in] E-mail to " + toAddress + ", subject \"" + subject + "\"" + (isHTML ? " (HTML)" : string.Empty) +
            ", attachment " + (attachmentFilePath ?? "none") + ":\n" + text);
    }
}
