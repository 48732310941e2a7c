/*
 * Text record carrying its content, an optional language and an encoding; the shorter constructors
 * chain to the full one with UTF8 and no language, and ToString returns only the text.
 */
using DallaRia.Common;

using Newtonsoft.Json;

namespace DallaRia.IoT.Records
{
    public class TextRecord : Record, ITextRecord
    {
        #region Properties
        public string Text { get; set; }

        public string Language { get; set; }

        public EncodingType Encoding { get; set; }
        #endregion

        #region Constructors
        internal TextRecord()
        {
        }

        public TextRecord(string text) : this(text, null, EncodingType.UTF8)
        {
        }

        public TextRecord(string text, string language) : this(text, language, EncodingType.UTF8)
        {
        }

        /// <summary>
        /// Json.NET builds instances through this constructor, matching JSON property names to its
        /// parameters.
        /// </summary>
        [JsonConstructor]
        public TextRecord(string text, string language, EncodingType encoding)
        {
            Text = text;
            Language = language;
            Encoding = encoding;
        }
        #endregion

        #region Static Methods
        /// <summary>
        /// Copies the three values into a new TextRecord; a null argument throws.
        /// </summary>
        public static TextRecord FromITextRecord(ITextRecord textRecord)
        {
            return new TextRecord(textRecord.Text, textRecord.Language, textRecord.Encoding);
        }
        #endregion

        #region Methods
        public override string ToString()
        {
            return Text;
        }
        #endregion
    }
}
