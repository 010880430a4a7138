/*
 * Sends a support ticket built from the four input fields. Submitting does nothing unless all four
 * fields are non-empty; otherwise a coroutine posts a JSON body with a Basic authorization header.
 * The popup closes once the request finishes, whether it failed or not. Field text is escaped
 * before it goes into the hand-built JSON string.
 */
using UnityEngine;
using System.Collections;
using System.Text;
using Quavarel.Managers;
using UnityEngine.UI;
using System.Collections.Generic;
using Quavarel.UI;

public class TicketSubmissionPopup : UIPopupBase
{
    public InputField emailField;
    public InputField ticketField;
    public InputField subjectField;
    public InputField nameField;

    public void SubmitTicket()
    {
        if(!string.IsNullOrEmpty(ticketField.text) && !string.IsNullOrEmpty(emailField.text)
        && !string.IsNullOrEmpty(subjectField.text) && !string.IsNullOrEmpty(nameField.text))
        {
            StartCoroutine(SendTicket());
        }
    }

    IEnumerator SendTicket()
    {
        Dictionary<string, string> headers = new Dictionary<string, string>();
        headers["Authorization"] = "Basic " + KoSingletonManager<CatCryptography>.Get.Decryptor.Decrypt("aHVkaUBjb2ludjBlLmNvbTpPbmVQdW5jaDEwOSEhQCMhQCVrZW1vam8=");
        headers["Content-Type"] = "application/json";

        string name = EscapeJson(this.nameField.text);
        string subject = EscapeJson(this.subjectField.text);
        string email = EscapeJson(this.emailField.text);
        string ticket = EscapeJson(this.ticketField.text);

        string postData = "{\"ticket\": {\"requester\": {\"name\": \"" + name + "\", \"email\": \"" + email + "\"}, \"submitter_id\": 5519623608, \"subject\": \"" + subject + "\", \"comment\": { \"body\": \"" + ticket + "\" }}}";

        var request = new WWW("https://quavarel.zendesk.com/api/v2/tickets.json", Encoding.UTF8.GetBytes(postData), headers);

        // Yielding the WWW suspends the coroutine until the response arrives; the error or the
        // response body is only logged.
        yield return request;

        if (!string.IsNullOrEmpty(request.error))
        {
            print(request.error);
        }
        else
        {
            Debug.Log(request.text);
        }
        AnimateAndClose();
    }

    static string EscapeJson(string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return value;
        }
        // Backslashes are doubled first so the backslashes added by the later replacements are not
        // doubled again. Control characters other than CR, LF and tab are left as they are.
        return value.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\r", "\\r").Replace("\n", "\\n").Replace("\t", "\\t");
    }
}
