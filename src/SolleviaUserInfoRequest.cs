/*
 * Drives a debug UI for SollenexAPITools web calls. GetUserID looks up the typed username, shows
 * the returned numeric id beside an eight-character code derived from it, then requests that
 * user's items and lists them; a failed step writes "error" instead. SendPrivateMessages sends the
 * message text to each username in a comma or semicolon separated list, one request after another,
 * replacing {username} in the text with each recipient.
 */
using Quavarel;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class SolleviaUserInfoRequest : KoBaseMonoBehaviour
{
    [Header("User Info")]
    [SerializeField] protected InputField usernameInput = null;
    [SerializeField] protected Text userIDOutput = null;
    [SerializeField] protected Text userItemsOutput = null;

    [Header("Private Message")]
    [SerializeField] protected InputField pmUsernamesInput = null;
    [SerializeField] protected InputField pmMessageInput = null;

    protected SollenexAPITools solleviaTools = new SollenexAPITools();

    public void GetUserID()
    {
        StartCoroutine(solleviaTools.GetUserInfo(usernameInput.text, GetUserIDCallback));
    }

    protected void GetUserIDCallback(SollenexAPITools.UserInfoResponse response)
    {
        if(response != null && response.success)
        {
            // Shows the id and its derived code as "id : code".
            userIDOutput.text = string.Format("{0} : {1}", response.user_id, UserIDToUUID(response.user_id));

            KoLogger.Log(userIDOutput.text);

            // The item request runs only after a successful id lookup.
            StartCoroutine(solleviaTools.GetUserItems(response.user_id, GetUserItemCallback));
        }
        else
        {
            userIDOutput.text = "error";
        }
    }

    protected void GetUserItemCallback(SollenexAPITools.UserItemResponse response)
    {
        if(response != null && response.success && response.items != null)
        {
            // The output is cleared before one line per item is appended.
            userItemsOutput.text = string.Empty;

            for (int i = 0; i < response.items.Count; i++)
            {
                userItemsOutput.text += string.Format("id: {0}, identifier: {1}\n", response.items[i].id, response.items[i].identifier);
            }
        }
        else
        {
            userItemsOutput.text = "error";
        }
    }

    protected string UserIDToUUID(int userID)
    {
        string chars = "ABCDEFGHKMNPTSWXYZ3456789";
        string ret = null;

        // The id's decimal string is hashed and the hash seeds System.Random, so a given id yields
        // the same code each time; for example id 42 hashes the string "42".
        int hashedUserID = (int) HashedString.StringToUInt(userID.ToString());

        System.Random r = new System.Random(hashedUserID);
        char[] tmpID = new char[8];
        for (int i = 0; i < tmpID.Length; i++)
        {
            // Each of the eight characters is drawn from the 25-character alphabet above.
            tmpID[i] = chars[r.Next(chars.Length)];
        }

        ret = new string(tmpID);

        return ret;
    }

    public void SendPrivateMessages()
    {
        this.StartCoroutine(this.SendPrivateMessagesCoroutine());
    }

    private IEnumerator SendPrivateMessagesCoroutine()
    {
        // Spaces are removed before splitting, so "a, b;c" gives a, b and c; empty entries from
        // doubled separators are skipped below.
        string[] usernames = pmUsernamesInput.text.Replace(" ", string.Empty).Split(new[] { ',', ';' });

        for (int i = 0; i < usernames.Length; i++)
        {
            string username = usernames[i];
            string content = pmMessageInput.text;
            content = content.Replace("{username}", username);

            if (!string.IsNullOrEmpty(username))
            {
                // Yielding the nested coroutine sends messages one at a time, in list order.
                yield return StartCoroutine(solleviaTools.SendPrivateMessageToUsername(username, content, (SollenexAPITools.PrivateMessageResponse response) =>
                {
                    if(response.success)
                    {
                        KoLogger.Log(string.Format("PM Sent successfully. User \"{0}\", Content \"{1}\"", username, content));
                    }
                    else
                    {
                        KoLogger.LogError(string.Format("PM failed to send. User \"{0}\", Content \"{1}\"", username, content));

                        // On failure each returned error string is logged separately.
                        for (int j = 0; j < response.errors.Length; j++)
                        {
                            KoLogger.LogError(response.errors[j]);
                        }
                    }
                }));
            }
        }
    }
}
