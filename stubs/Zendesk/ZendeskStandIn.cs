// Stand-in for the Zendesk ticket API that TicketSubmissionPopup posts to (https://quavarel.zendesk.com/api/v2/tickets.json): answered in process through the WWW stand-in; each ticket is kept as a file under Application.persistentDataPath/tickets; nothing leaves the machine.
using System.Collections.Generic;
using System.IO;
using System.Text;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Headless;

namespace Zendesk
{
    public static class ZendeskStandIn
    {
        private const string TicketsUrl = "https://quavarel.zendesk.com/api/v2/tickets.json";

        /// <summary>
        /// Serves the ticket address for WWW from now on.
        /// </summary>
        public static void Register()
        {
            WebHandlers.Register(Serve);
        }

        private static byte[] Serve(string url, byte[] postData, Dictionary<string, string> headers)
        {
            if (url != TicketsUrl)
            {
                return null;
            }

            JObject ticket = (postData != null) ? JObject.Parse(Encoding.UTF8.GetString(postData))["ticket"] as JObject : null;
            if (ticket == null)
            {
                return Encoding.UTF8.GetBytes("{\"error\":\"RecordInvalid\",\"description\":\"A ticket is required\"}");
            }

            string folder = Path.Combine(Application.persistentDataPath, "tickets");
            Directory.CreateDirectory(folder);
            int id = Directory.GetFiles(folder, "ticket-*.json").Length + 1;
            ticket["id"] = id;
            ticket["status"] = "new";
            File.WriteAllText(Path.Combine(folder, "ticket-" + id + ".json"), ticket.ToString());
            Debug.Log("[Zendesk stand-in] Ticket " + id + " filed: \"" + ticket["subject"] + "\"");

            return Encoding.UTF8.GetBytes(new JObject { { "ticket", ticket } }.ToString());
        }
    }
}
