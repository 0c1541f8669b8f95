/*
 * Json.NET converter that lets Stream-typed properties travel as Base64 byte arrays. On read, the
 * bytes are wrapped in a new MemoryStream. On write, any stream is first copied into memory and
 * then serialized as its byte array.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace LanroRen.RestServiceConsumer
{
    public class MemoryStreamJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            // Accepts Stream and every type derived from it.
            return typeof(Stream).GetTypeInfo().IsAssignableFrom(objectType.GetTypeInfo());
        }
 
        public override object ReadJson(JsonReader reader,
         Type objectType, object existingValue, JsonSerializer serializer)
        {
            // A null JSON value gives an empty stream, not null.
            byte[] bytes = serializer.Deserialize<byte[]>(reader);
            if (bytes == null)
            {
                return new MemoryStream();
            }
            return new MemoryStream(bytes);
        }
 
        public override void WriteJson(JsonWriter writer, 
            object value, JsonSerializer serializer)
        {
            // A non-memory stream is copied from its current position into a new MemoryStream.
            if (!(value is MemoryStream) && value is Stream)
            {
                var ms = new MemoryStream();
                ((Stream) value).CopyTo(ms);
                value = ms;
            }
            // ToArray returns the whole buffer regardless of the stream's position.
            byte[] bytes = ((MemoryStream) value).ToArray();
            serializer.Serialize(writer, bytes);
        }
    }
}
