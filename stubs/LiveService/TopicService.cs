// Stands in for the Live topic service: GET and POST of api/v1/models/{qr}/topics, PUT and DELETE of
// api/v1/models/{qr}/topics/{id}. Topics are kept in memory per model as they were sent; the service
// gives the topic and every comment, attribute and viewpoint without one a new id.
namespace LiveService
{
    using Newtonsoft.Json.Linq;
    using System.Collections.Generic;
    using System.Linq;

    public class TopicService
    {
        private readonly Dictionary<string, List<JObject>> models = new Dictionary<string, List<JObject>>();
        private int lastId;

        /// <summary>
        /// parts is the path after api/v1/models/: {qr}, "topics" and the optional topic id.
        /// </summary>
        public Reply Handle(string method, string[] parts, string body)
        {
            int id = 0;
            if (parts.Length < 2 || parts.Length > 3 || parts[1] != "topics" || (parts.Length == 3 && !int.TryParse(parts[2], out id)))
            {
                return Reply.Error(404, "not_found");
            }

            List<JObject> topics;
            if (!this.models.TryGetValue(parts[0], out topics))
            {
                topics = this.models[parts[0]] = new List<JObject>();
            }

            if (parts.Length == 2)
            {
                switch (method)
                {
                    case "GET":
                        return new Reply(200, new JArray(topics));
                    case "POST":
                        var added = Reply.Parse(body);
                        added["id"] = ++this.lastId;
                        this.GiveIds(added);
                        topics.Add(added);
                        return new Reply(201, added);
                    default:
                        return Reply.Error(405, "method_not_allowed");
                }
            }

            int index = topics.FindIndex(topic => (int)topic["id"] == id);
            if (index < 0)
            {
                return Reply.Error(404, "not_found");
            }

            switch (method)
            {
                case "PUT":
                    var updated = Reply.Parse(body);
                    updated["id"] = id;
                    this.GiveIds(updated);
                    topics[index] = updated;
                    return new Reply(200, updated);
                case "DELETE":
                    topics.RemoveAt(index);
                    return new Reply(200, null);
                default:
                    return Reply.Error(405, "method_not_allowed");
            }
        }

        /// <summary>
        /// Numbers the nested objects in document order, so attributes get rising ids in the order sent.
        /// </summary>
        private void GiveIds(JObject topic)
        {
            foreach (var item in topic.Descendants().OfType<JObject>().ToList())
            {
                if (((int?)item["id"] ?? 0) == 0)
                {
                    item["id"] = ++this.lastId;
                }
            }
        }
    }
}
