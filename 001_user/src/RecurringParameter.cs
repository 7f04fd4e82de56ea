using System.IO;
using System.Xml.Serialization;

namespace user
{
    /// <summary>A payment profile's recurring terms, carried in the portal session as XML.</summary>
    public class RecurringParameter
    {
        public string GetString()
        {
            using (StringWriter w = new StringWriter())
            {
                new XmlSerializer(typeof(RecurringParameter)).Serialize(w, this);
                return w.ToString();
            }
        }

        /// <summary>Null for text that is not one.</summary>
        public static RecurringParameter GetFromString(string Text)
        {
            try
            {
                using (StringReader r = new StringReader(Text))
                    return (RecurringParameter)new XmlSerializer(typeof(RecurringParameter)).Deserialize(r);
            }
            catch (System.Exception)
            {
                return null;
            }
        }
    }
}
