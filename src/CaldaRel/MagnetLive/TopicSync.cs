/*
 * Reads, creates, deletes and updates a model's topics on a remote server through HTTP endpoints
 * under api/v1/models/{qrCode}/topics, and converts between the local Topic objects and the JSON
 * shapes the server uses. Each async method builds its URL with MagnetLiveHelper.GetEndPointUrl,
 * runs a blocking WebRequest inside Task.Factory.StartNew, and wraps any failure in a
 * SynchronizationException. Topic bodies go through DataContractJsonSerializer using the nested
 * data-model classes, with TopicToDataModel on the way out and DataModelToTopic on the way back.
 * Each attribute's type field carries a nested JSON string, written and read with Newtonsoft, that
 * describes the attribute's format.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Threading.Tasks;
using CaldaRel.Geometry;
using CaldaRel.Topics;
using TopicFormatNS;

namespace CaldaRel.MagnetLive
{
    public class TopicSync
    {
        /// <summary>
        /// Fetches every topic of the model and pairs each one with the attribute format rebuilt
        /// from the same server record. Returns an empty dictionary when the server answers with a
        /// success code other than 200 or the body does not deserialize to a topic sequence.
        /// </summary>
        public static async Task<Dictionary<Topic, TopicFormat>> GetAllTopicsAsync(string qrCode)
        {
            string listTopicsUrl = MagnetLiveHelper.GetEndPointUrl(string.Format("api/v1/models/{0}/topics", qrCode));
            // The blocking request and the JSON read run on a task so that the awaiting caller is
            // not held up by the network call.
            var topicDataModels = await Task.Factory.StartNew(() =>
            {
                var request = WebRequest.Create(listTopicsUrl);
                request.Method = "GET";

                var jsonSerializer = new DataContractJsonSerializer(typeof(IEnumerable<TopicDataModel>));
                try
                {
                    var response = request.GetResponse() as HttpWebResponse;

                    // Error statuses make GetResponse throw, and the catch below handles that
                    // case, so this check only filters out other success codes.
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        using (var responseStream = response.GetResponseStream())
                        {

                            return jsonSerializer.ReadObject(responseStream) as IEnumerable<TopicDataModel>;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Every failure inside the block is rethrown with the cause kept as the inner
                    // exception, including JSON that cannot be read into TopicDataModel.
                    throw new SynchronizationException("Failed to get list of topics from Magnet Live server", ex);
                }

                return null;
            });

            if (topicDataModels == null)
            {
                return new Dictionary<Topic, TopicFormat>();
            }
            else
            {
                // Both selections run over the same sequence in the same order, so the nth topic
                // and the nth format come from the same data model, and Zip pairs them by
                // position.
                IEnumerable<Topic> topics = topicDataModels.Select(t => DataModelToTopic(t));
                IEnumerable<TopicFormat> topicFormats = topicDataModels.Select(t => TopicDataModelToTopicFormat(t));
                // A format can be null here when TopicDataModelToTopicFormat fails on that record.
                // ToDictionary throws if two topics compare as equal keys.
                return topics.Zip(topicFormats, (topic, topicFormat) => new Tuple<Topic, TopicFormat>(topic, topicFormat)).ToDictionary(pair => pair.Item1, pair => pair.Item2);
            }
        }

        /// <summary>
        /// Posts the local topic and returns the server's copy of it converted back into a Topic.
        /// The result is null when the response body does not deserialize into a TopicDataModel.
        /// </summary>
        public static async Task<Topic> AddTopicAsync(Topic topic, string qrCode)
        {
            string addTopicUrl = MagnetLiveHelper.GetEndPointUrl(string.Format("api/v1/models/{0}/topics/", qrCode));
            var topicDataModel = TopicToDataModel(topic);

            var resultDataModel = await Task.Factory.StartNew(() =>
            {
                // The body is serialized into memory first so that its exact byte count is known
                // before the request stream is opened.
                var memStream = new MemoryStream();
                var jsonSerializer = new DataContractJsonSerializer(typeof(TopicDataModel));
                jsonSerializer.WriteObject(memStream, topicDataModel);

                var data = memStream.ToArray();
                memStream.Close();

                var request = (HttpWebRequest)WebRequest.Create(addTopicUrl);
                request.Method = "POST";
                request.ContentType = "application/json";
                // ContentLength must equal the number of bytes written to the request stream
                // below, which is why it is set from data.Length.
                request.ContentLength = data.Length;

                try
                {
                    using (var requestStream = request.GetRequestStream())
                    {
                        requestStream.Write(data, 0, data.Length);
                    }

                    var jsonResponse = (HttpWebResponse)request.GetResponse();
                    // The server must answer 201 with an application/json content type. A charset
                    // suffix after the media type is allowed.
                    if (jsonResponse.StatusCode != HttpStatusCode.Created || jsonResponse.ContentType.Split(';')[0].Trim() != "application/json")
                    {
                        // The response is closed before throwing so its connection is released.
                        // The WebException thrown next is caught below and wrapped like any other
                        // failure.
                        jsonResponse.Close();
                        throw new WebException("Failed to receive a response from Magnet Live server");
                    }

                    using (var responseStream = jsonResponse.GetResponseStream())
                    {
                        return jsonSerializer.ReadObject(responseStream) as TopicDataModel;
                    }
                }
                catch (Exception ex)
                {
                    // This wraps both network errors and the status or content-type rejection
                    // above. The original exception stays available as the inner exception.
                    throw new SynchronizationException("Failed to add topic to Magnet Live server", ex);
                }
            });

            Topic resultTopic = null;
            if (resultDataModel != null)
            {
                resultTopic = DataModelToTopic(resultDataModel);
            }

            return resultTopic;
        }

        /// <summary>
        /// Deletes the topic addressed by its server id, LiveDbId. Returns true only when the
        /// server answers 200; other success codes such as 204 return false, and error statuses
        /// surface as SynchronizationException.
        /// </summary>
        public static async Task<bool> DeleteTopicAsync(Topic topic, string qrCode)
        {
            string deleteTopicUrl = MagnetLiveHelper.GetEndPointUrl(string.Format("api/v1/models/{0}/topics/{1}", qrCode, topic.LiveDbId));

            return await Task.Factory.StartNew(() =>
            {
                var request = WebRequest.Create(deleteTopicUrl);
                request.Method = "DELETE";

                try
                {
                    // The using statement covers only the following if statement, so the response
                    // is disposed on both the true and the fallthrough paths.
                    using (var response = request.GetResponse() as HttpWebResponse)
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    throw new SynchronizationException("Failed to delete topic from Magnet Live server", ex);
                }

                return false;
            });
        }

        /// <summary>
        /// Sends the whole serialized topic with PUT to the URL of its LiveDbId and returns the
        /// server's copy as a Topic. Unlike AddTopicAsync, it accepts only status 200 and does not
        /// check the response content type.
        /// </summary>
        public static async Task<Topic> UpdateTopicAsync(Topic topic, string qrCode)
        {
            string updateTopicUrl = MagnetLiveHelper.GetEndPointUrl(string.Format("api/v1/models/{0}/topics/{1}", qrCode, topic.LiveDbId));
            var topicDataModel = TopicToDataModel(topic);

            var resultDataModel = await Task.Factory.StartNew(() =>
            {
                var memStream = new MemoryStream();
                var jsonSerializer = new DataContractJsonSerializer(typeof(TopicDataModel));
                jsonSerializer.WriteObject(memStream, topicDataModel);

                var data = memStream.ToArray();
                memStream.Close();

                var request = (HttpWebRequest)WebRequest.Create(updateTopicUrl);
                request.Method = "PUT";
                request.ContentType = "application/json";
                request.ContentLength = data.Length;

                try
                {
                    using (var requestStream = request.GetRequestStream())
                    {
                        requestStream.Write(data, 0, data.Length);
                    }

                    // Any status other than 200 is treated as failure, including other 2xx codes.
                    var jsonResponse = (HttpWebResponse)request.GetResponse();
                    if (jsonResponse.StatusCode != HttpStatusCode.OK)
                    {
                        jsonResponse.Close();
                        throw new WebException("Failed to receive a response from Magnet Live server");
                    }

                    using (var responseStream = jsonResponse.GetResponseStream())
                    {
                        return jsonSerializer.ReadObject(responseStream) as TopicDataModel;
                    }
                }
                catch (Exception ex)
                {
                    throw new SynchronizationException("Failed to add topic to Magnet Live server", ex);
                }
            });

            Topic resultTopic = null;
            if (resultDataModel != null)
            {
                resultTopic = DataModelToTopic(resultDataModel);
            }

            return resultTopic;
        }

        /// <summary>
        /// Gives the JSON shape of one topic; each DataMember name is the key used on the wire.
        /// Timestamps are strings: TopicToDataModel writes them in round-trip "o" format and
        /// DataModelToTopic reads them back with RoundtripKind.
        /// </summary>
        [DataContract]
        public class TopicDataModel
        {
            [DataMember(Name = "id")]
            public int Id { get; set; }

            [DataMember(Name = "client_id")]
            public string ClientId { get; set; }

            [DataMember(Name = "name")]
            public string Name { get; set; }

            [DataMember(Name = "author")]
            public string Author { get; set; }

            /// <summary>
            /// Decides whether the marker coordinates mean anything. DataModelToTopic builds a
            /// marker only when this flag is true, whatever the coordinate values are.
            /// </summary>
            [DataMember(Name = "has_marker")]
            public bool HasMarker { get; set; }

            /// <summary>
            /// The coordinates are nullable for reading. TopicToDataModel always fills them, using
            /// 0.0 when the topic has no marker.
            /// </summary>
            [DataMember(Name = "marker_x")]
            public double? MarkerX { get; set; }

            [DataMember(Name = "marker_y")]
            public double? MarkerY { get; set; }

            [DataMember(Name = "marker_z")]
            public double? MarkerZ { get; set; }

            [DataMember(Name = "modified_timestamp")]
            public string ModifiedTimestamp { get; set; }

            [DataMember(Name = "posted_timestamp")]
            public string PostedTimestamp { get; set; }

            [DataMember(Name = "comments")]
            public IEnumerable<CommentDataModel> Comments { get; set; }

            [DataMember(Name = "description")]
            public string Description { get; set; }

            [DataMember(Name = "text")]
            public string Text { get; set; }

            [DataMember(Name = "summary")]
            public string Summary { get; set; }

            [DataMember(Name = "viewpoints")]
            public IEnumerable<Viewpoint> Viewpoints { get; set; }

            /// <summary>
            /// The order of this list does not matter to readers here, because both attribute
            /// readers sort it by Id.
            /// </summary>
            [DataMember(Name = "attributes")]
            public IEnumerable<TopicAttributeDataModel> Attributes { get; set; }
        }

        [DataContract]
        public class TopicAttributeDataModel
        {
            [DataMember(Name = "id")]
            public int Id { get; set; }

            [DataMember(Name = "client_id")]
            public string ClientId { get; set; }

            [DataMember(Name = "name")]
            public string Name { get; set; }

            [DataMember(Name = "value")]
            public string Value { get; set; }

            /// <summary>
            /// Holds either a bare type name or a JSON object string shaped like
            /// TopicAttributeFormatDataModel. TopicToDataModel always writes the JSON form.
            /// </summary>
            [DataMember(Name = "type")]
            public string Type { get; set; }

            [DataMember(Name = "modified_timestamp")]
            public string ModifiedTimestamp { get; set; }

            [DataMember(Name = "posted_timestamp")]
            public string PostedTimestamp { get; set; }
        }

        /// <summary>
        /// Gives the JSON shape of one comment on a topic. Its viewpoints use the same nested
        /// Viewpoint class as the topic.
        /// </summary>
        [DataContract]
        public class CommentDataModel
        {
            [DataMember(Name = "id")]
            public int Id { get; set; }

            [DataMember(Name = "client_id")]
            public string ClientId { get; set; }

            [DataMember(Name = "text")]
            public string Text { get; set; }

            [DataMember(Name = "author")]
            public string Author { get; set; }

            [DataMember(Name = "viewpoints")]
            public IEnumerable<Viewpoint> Viewpoints { get; set; }

            [DataMember(Name = "posted_timestamp")]
            public string PostedTimestamp { get; set; }

            [DataMember(Name = "modified_timestamp")]
            public string ModifiedTimestamp { get; set; }
        }

        /// <summary>
        /// This nested class has the same simple name as CaldaRel.Topics.Viewpoint, which is why
        /// the local type is always written fully qualified in this file.
        /// </summary>
        [DataContract]
        public class Viewpoint
        {
            /// <summary>
            /// Copies a local viewpoint into wire form. This has a side effect: a blank local Id is
            /// replaced on the source object with a new GUID, so later sends of that viewpoint
            /// reuse the same client id.
            /// </summary>
            public Viewpoint(CaldaRel.Topics.Viewpoint topicViewpoint)
            {
                this.Id = topicViewpoint.LiveDbId;

                if (string.IsNullOrWhiteSpace(topicViewpoint.Id))
                {
                    topicViewpoint.Id = Guid.NewGuid().ToString();
                }

                this.ClientId = topicViewpoint.Id;

                // Camera X/Y/Z map to x/y/z and LX/LY/LZ map to eye_x/eye_y/eye_z.
                // DataModelToTopic applies the reverse mapping, so a round trip keeps each camera
                // value in its place.
                this.X = topicViewpoint.Camera.X;
                this.Y = topicViewpoint.Camera.Y;
                this.Z = topicViewpoint.Camera.Z;
                this.EyeX = topicViewpoint.Camera.LX;
                this.EyeY = topicViewpoint.Camera.LY;
                this.EyeZ = topicViewpoint.Camera.LZ;
            }

            [DataMember(Name = "x")]
            public double X { get; set; }

            [DataMember(Name = "y")]
            public double Y { get; set; }

            [DataMember(Name = "z")]
            public double Z { get; set; }

            [DataMember(Name = "eye_x")]
            public double EyeX { get; set; }

            [DataMember(Name = "eye_y")]
            public double EyeY { get; set; }

            [DataMember(Name = "eye_z")]
            public double EyeZ { get; set; }

            [DataMember(Name = "client_id")]
            public string ClientId { get; set; }

            [DataMember(Name = "id")]
            public int Id { get; set; }
        }

        /// <summary>
        /// Flattens a Topic, its viewpoints, comments and attributes into the wire model. Each
        /// attribute's type is looked up through the project-wide VdcProject.Instance.TopicFormat,
        /// so the result depends on that shared state as well as on the topic.
        /// </summary>
        public static TopicDataModel TopicToDataModel(Topic topic)
        {
            return new TopicDataModel
            {
                ClientId = topic.Id,
                Id = topic.LiveDbId,
                Name = topic.Heading,
                Author = topic.Author,
                Text = topic.Text,
                Description = topic.Description,
                Summary = topic.Summary,
                HasMarker = topic.HasValidMarker(),
                MarkerX = topic.marker?.x ?? 0.0,
                MarkerY = topic.marker?.y ?? 0.0,
                MarkerZ = topic.marker?.z ?? 0.0,
                ModifiedTimestamp = topic.Modified.ToString("o"),
                PostedTimestamp = topic.Posted.ToString("o"),
                Viewpoints = topic.Viewpoints.Select(viewpoint => new Viewpoint(viewpoint)).ToArray(),
                Comments = topic.Comments.Select(comment => new CommentDataModel
                {
                    ClientId = comment.Id,
                    Id = comment.LiveDbId,
                    PostedTimestamp = comment.Posted.ToString("o"),
                    ModifiedTimestamp = comment.Modified.ToString("o"),
                    Text = comment.Text,
                    Author = comment.Author,
                    Viewpoints = comment.viewpoints.Select(viewpoint => new Viewpoint(viewpoint)).ToArray()
                }).ToArray(),
                Attributes = topic.Attributes.Select(attr =>
                {
                    // Date attributes are sent in round-trip "o" text, and a missing date becomes
                    // a null value. Every other type sends the attribute's Value string unchanged.
                    string strValue;
                    switch (attr.Type)
                    {
                        case TopicAttribute.Types.Date:
                            strValue = attr.DateValue?.ToString("o");
                            break;
                        default:
                            strValue = attr.Value;
                            break;
                    }

                    // The format found for the attribute is serialized with Newtonsoft into the
                    // Type string. For example, a format named "Due" of type "Date" becomes
                    // {"name":"Due","type":"Date",...}.
                    return new TopicAttributeDataModel
                    {
                        ClientId = attr.Id,
                        Id = attr.LiveDbId,
                        Type = JsonConvert.SerializeObject(TopicAttributeFormatToDataModel(VdcProject.Instance.TopicFormat.Find(attr))),
                        Name = attr.Name,
                        Value = strValue,
                        ModifiedTimestamp = attr.Modified.ToString("o"),
                        PostedTimestamp = attr.Modified.ToString("o")
                    };
                }).ToArray()
            };
        }

        /// <summary>
        /// Builds a Topic from a server record. DateTime.Parse throws on a null or malformed
        /// timestamp, and Select throws on a null viewpoints or comments list, so a record missing
        /// any of these fails the whole conversion.
        /// </summary>
        public static Topic DataModelToTopic(TopicDataModel topicDataModel)
        {
            // A record with has_marker true but missing coordinates gets 0.0 for each missing
            // axis.
            var topic = new Topic
            {
                Id = topicDataModel.ClientId,
                LiveDbId = topicDataModel.Id,
                Author = topicDataModel.Author,
                Description = topicDataModel.Description,
                marker = topicDataModel.HasMarker ? new VdcPoint3D(topicDataModel.MarkerX ?? 0.0, topicDataModel.MarkerY ?? 0.0, topicDataModel.MarkerZ ?? 0.0) : null,

                Heading = topicDataModel.Name,
                Summary = topicDataModel.Summary,
                Text = topicDataModel.Text,
                Modified = DateTime.Parse(topicDataModel.ModifiedTimestamp, null, DateTimeStyles.RoundtripKind),
                Posted = DateTime.Parse(topicDataModel.PostedTimestamp, null, DateTimeStyles.RoundtripKind),
                viewpoints = new ObservableBindingList<CaldaRel.Topics.Viewpoint>(topicDataModel.Viewpoints.Select(viewpoint => new CaldaRel.Topics.Viewpoint
                {
                    Id = viewpoint.ClientId,
                    LiveDbId = viewpoint.Id,
                    Camera = new KeyFrame
                    {
                        X = viewpoint.X,
                        Y = viewpoint.Y,
                        Z = viewpoint.Z,
                        LX = viewpoint.EyeX,
                        LY = viewpoint.EyeY,
                        LZ = viewpoint.EyeZ
                    }
                }).ToList()),
                Comments = new ObservableBindingList<Comment>(topicDataModel.Comments.Select(comment => new Comment
                {
                    Id = comment.ClientId,
                    LiveDbId = comment.Id,
                    Text = comment.Text,
                    Author = comment.Author,
                    Posted = DateTime.Parse(comment.PostedTimestamp, null, DateTimeStyles.RoundtripKind),
                    Modified = DateTime.Parse(comment.ModifiedTimestamp, null, DateTimeStyles.RoundtripKind),
                    viewpoints = new ObservableBindingList<CaldaRel.Topics.Viewpoint>(comment.Viewpoints.Select(viewpoint => new CaldaRel.Topics.Viewpoint
                    {
                        Id = viewpoint.ClientId,
                        LiveDbId = viewpoint.Id,
                        Camera = new KeyFrame
                        {
                            X = viewpoint.X,
                            Y = viewpoint.Y,
                            Z = viewpoint.Z,
                            LX = viewpoint.EyeX,
                            LY = viewpoint.EyeY,
                            LZ = viewpoint.EyeZ
                        }
                    }).ToList())
                }).OrderBy(comment => comment.Posted).ToList()),
            };

            // Attributes are set after the initializer and come back sorted by server id, matching
            // the order that TopicDataModelToTopicFormat uses.
            topic.Attributes = new ObservableBindingList<TopicAttribute>(GetTopicAttributeListFromTopicDataModel(topicDataModel));

            return topic;
        }

        /// <summary>
        /// Rebuilds a topic format from the nested JSON in each attribute's Type, sorted by
        /// attribute Id so that column i lines up with attribute i of the same topic. A single
        /// attribute whose Type is not valid JSON, such as a bare name like "Text", makes the whole
        /// format null.
        /// </summary>
        static private TopicFormat TopicDataModelToTopicFormat(TopicDataModel topicDataModel)
        {
            try
            {
                List<TopicAttributeFormat> topicAttrFormatList
                    = topicDataModel.Attributes.OrderBy(attr => attr.Id).Select(attr =>
                    DataModelToTopicAttributeFormat(JsonConvert.DeserializeObject<TopicAttributeFormatDataModel>(attr.Type))).ToList();

                return new TopicFormat { topicAttributeFormat = topicAttrFormatList };
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Turns each wire attribute into a typed TopicAttribute. The type is resolved in order: an
        /// exact-case enum name first, then the type field of a nested JSON format matched ignoring
        /// case, and otherwise Text.
        /// </summary>
        static private List<TopicAttribute> GetTopicAttributeListFromTopicDataModel(TopicDataModel topicDataModel)
        {
            return topicDataModel.Attributes.Select(attr =>
            {
                var attribute = new TopicAttribute { LiveDbId = attr.Id };

                var type = TopicAttribute.Types.Text;
                if (!Enum.TryParse<TopicAttribute.Types>(attr.Type, out type))
                {
                    // A failed Enum.TryParse sets its out value to the enum default, so type is
                    // reset to Text before the JSON attempt.
                    type = TopicAttribute.Types.Text;
                    // The type can be JSON format representation for an attribute format, try deserializing it
                    try
                    {
                        // For example, a Type of {"name":"Due","type":"date"} yields "date", which
                        // matches Date ignoring case.
                        var attributeFormatDataModel = JsonConvert.DeserializeObject<TopicAttributeFormatDataModel>(attr.Type);

                        // A parseable JSON type with an unknown name becomes Text, matched
                        // ignoring case. If the JSON itself fails, type stays Text.
                        if (attributeFormatDataModel != null &&
                            !Enum.TryParse(attributeFormatDataModel.Type, true, out type))
                        {
                            // This reset is needed for the same reason as above: a failed TryParse
                            // would otherwise leave the enum default rather than Text.
                            type = TopicAttribute.Types.Text;
                        }
                    }
                    catch (Exception)
                    {
                        // do nothing
                    }
                }

                attribute.Type = type;
                attribute.Name = attr.Name;

                // Only Text, Number and Date fill a value here. Any other resolved type leaves the
                // attribute with no value set.
                switch (type)
                {
                    case TopicAttribute.Types.Text:
                        attribute.StringValue = attr.Value;
                        break;

                    case TopicAttribute.Types.Number:
                        double dblValue;
                        // Number values are parsed in invariant culture with NumberStyles.Any, so
                        // "1,234.5" gives 1234.5. Text that cannot be parsed becomes 0.
                        attribute.DoubleValue = double.TryParse(attr.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out dblValue) ? dblValue : 0;
                        break;

                    case TopicAttribute.Types.Date:
                        // Dates are parsed with the current culture and default styles, unlike the
                        // topic timestamps, which use RoundtripKind. A value that cannot be parsed
                        // becomes null.
                        attribute.DateValue = DateTime.TryParse(attr.Value, out var parsedDateTime) ? parsedDateTime : (DateTime?)null;
                        break;
                }

                return attribute;
            }).OrderBy(attr => attr.LiveDbId).ToList();
        }

        /// <summary>
        /// Describes the format of one attribute column. It is serialized with Newtonsoft rather
        /// than DataContract, and the resulting JSON travels as a string inside the attribute's
        /// type field.
        /// </summary>
        public class TopicAttributeFormatDataModel
        {
            [JsonProperty("name")]
            public string Name { get; set; }

            [JsonProperty("type")]
            public string Type { get; set; }

            /// <summary>
            /// Lists the allowed values of an enumerated column, each with its display color.
            /// </summary>
            [JsonProperty("values")]
            public IEnumerable<AttributeTypeEnumValueDataModel> Values { get; set; }

            [JsonProperty("is_marker_property")]
            public bool IsMarkerProperty { get; set; }
        }

        public class AttributeTypeEnumValueDataModel
        {
            [JsonProperty("value")]
            public string Value { get; set; }

            [JsonProperty("color")]
            public string Color { get; set; }
        }
        
        /// <summary>
        /// Maps a local column format onto its JSON form, copying name, type, the marker flag and
        /// each enum value with its color.
        /// </summary>
        static private TopicAttributeFormatDataModel TopicAttributeFormatToDataModel(TopicAttributeFormat topicAttrFormat)
        {
            return new TopicAttributeFormatDataModel {
                Name = topicAttrFormat.columnName,
                Type = topicAttrFormat.columnType,
                IsMarkerProperty = topicAttrFormat.UseForMarkers,
                Values = topicAttrFormat.valueEnums.Select(enumValue => new AttributeTypeEnumValueDataModel {
                    Color = enumValue.color,
                    Value = enumValue.enumName
                }).ToArray()
            };
        }

        /// <summary>
        /// Reverses TopicAttributeFormatToDataModel and fills in defaults for missing fields: an
        /// empty name, the type name of Text, an empty value list, an empty color, and "Not
        /// defined" for an unnamed enum value.
        /// </summary>
        static private TopicAttributeFormat DataModelToTopicAttributeFormat(TopicAttributeFormatDataModel dataModel)
        {
            return new TopicAttributeFormat
            {
                columnName = dataModel.Name ?? string.Empty,
                columnType = dataModel.Type ?? TopicAttribute.Types.Text.ToString(),
                UseForMarkers = dataModel.IsMarkerProperty,
                valueEnums = (dataModel.Values ?? new List<AttributeTypeEnumValueDataModel>()).Select(value => new EnumValueInfo
                {
                    color = value.Color ?? string.Empty,
                    enumName = value.Value ?? "Not defined"
                }).ToList()
            };
        }
    }
}
