using System;

using DallaRia.Common;
using DallaRia.Nfc.Resources;
using DallaRia.IoT.Records;

namespace DallaRia.Nfc.Ndef
{
    /// <summary>
    /// Implements a NDEF Email record which encapsulates an email address, a subject and a message.
    /// </summary>
    public sealed class NdefEmailRecord : NdefUriRecord
    {
        /// <summary>
        /// Uri.Scheme comes back lowercased, so an exact comparison with this lowercase value is
        /// enough.
        /// </summary>
        internal const string MailtoScheme = "mailto";

        internal NdefEmailRecord(Uri uri)
            : base(uri)
        {
            // Only mailto URIs are accepted, so To, Subject and Body can rely on that form. Any
            // other scheme throws.
            if (uri.Scheme != MailtoScheme)
            {
                throw new ArgumentException(Strings.InvalidUri);
            }
        }

        /// <summary>
        /// Gets the recipient's email address.
        /// </summary>
        public string To
        {
            get
            {
                var uriString = Uri.ToString();

                // The address part runs up to the first '?'. With no query, the whole URI string
                // is returned.
                var end = uriString.IndexOf('?');

                if (end < 0)
                {
                    return uriString;
                }

                return uriString.Substring(0, end);
            }
        }

        /// <summary>
        /// Gets the email's subject;
        /// </summary>
        public string Subject
        {
            get { return GetParameter(Uri.ToString(), "subject"); }
        }

        /// <summary>
        /// Gets the email's body (the message).
        /// </summary>
        public string Body
        {
            get { return GetParameter(Uri.ToString(), "body"); }
        }

        /// <summary>
        /// Creates an <see cref="EmailRecord"/> from an <see cref="NdefEmailRecord"/>.
        /// </summary>
        /// <returns>Returns an <see cref="EmailRecord"/>.</returns>
        public EmailRecord ToEmailRecord()
        {
            return new EmailRecord(
                GetUriParameter(Uri.ToString(), "mailto"),
                GetUriParameter(Uri.ToString(), "subject"),
                GetUriParameter(Uri.ToString(), "body")
            );
        }

        /// <summary>
        /// Creates a <see cref="NdefEmailRecord"/> from an <see cref="EmailRecord"/>.
        /// </summary>
        /// <param name="record">EmailRecord to construct from.</param>
        /// <returns>Returns an <see cref="NdefEmailRecord"/>.</returns>
        public static NdefEmailRecord FromEmailRecord(EmailRecord record)
        {
            var uriString = "";

            if (!String.IsNullOrWhiteSpace(record.To))
            {
                uriString = uriString + record.To;
            }

            // Tracks whether '?' has been written yet. Body is joined with '&' after a subject and
            // with '?' otherwise: subject "Hi" and body "Yo" give "?subject=Hi&body=Yo", body
            // alone gives "?body=Yo". The values are escaped, so an '&' or '=' in them stays text.
            var isFirstSeparator = true;

            if (!String.IsNullOrWhiteSpace(record.Subject))
            {
                uriString += $"?subject={Uri.EscapeDataString(record.Subject)}";
                isFirstSeparator = false;
            }

            if (!String.IsNullOrWhiteSpace(record.Body))
            {
                uriString += $"{(isFirstSeparator ? "?" : "&")}body={Uri.EscapeDataString(record.Body)}";
            }

            // If To is blank, the string has no scheme, so the Uri constructor throws. A scheme
            // other than mailto makes this class's constructor throw.
            return new NdefEmailRecord(new Uri(uriString));
        }

        /// <summary>
        /// The parameter name is matched case-insensitively. Blank input or an unknown name yields
        /// null.
        /// </summary>
        private static string GetUriParameter(string value, string parameter)
        {
            if (String.IsNullOrWhiteSpace(value) || String.IsNullOrWhiteSpace(parameter))
            {
                return null;
            }

            var name = parameter.ToLower();

            switch (name)
            {
                    case "mailto":
                    {
                        var start = value.IndexOf('?');
                        return start < 0 ? value : value.Substring(0, start);
                    }
                case "subject":
                case "body":
                    return GetParameter(value, name);
                default:
                    return null;
            }
        }


        private static string GetParameter(string value, string parameter)
        {
            // The search runs on a lowercased copy so "Subject=" also matches, but the value is
            // cut from the original string and keeps its case.
            var lowered = value.ToLower();
            var key = parameter + "=";
            var start = lowered.IndexOf(key);

            int end;

            switch (start)
            {
                // A missing name yields null, and so does a match at index 0.
                case -1:
                case 0:
                    return null;
                default:
                    start = start + key.Length;
                    // end is relative to start. When it is 0 or below, the value runs to the end
                    // of the string. For "...?subject=Hi&body=Yo", end is 2 and the subject is
                    // "Hi".
                    end = lowered.Substring(start).IndexOf('&');

                    if (end > 0)
                    {
                        // Escapes are decoded, so "%20" becomes a space.
                        return Uri.UnescapeDataString(value.Substring(start, end));
                    }
                    else
                    {
                        return Uri.UnescapeDataString(value.Substring(start));
                    }
            }
        }

        /// <summary> A string that represents the current object.</summary>
        /// <returns> A string that represents the current object.</returns>
        public override string ToString()
        {
            var str = "";

            if (!string.IsNullOrWhiteSpace(To))
            {
                str += $"To: {To}";
            }

            if (!string.IsNullOrWhiteSpace(Subject))
            {
                str += $", Subject: {Subject}";
            }

            if (!string.IsNullOrWhiteSpace(Body))
            {
                str += $", Body: {Body}";
            }

            return StringHelper.TrimNull(str);
        }
    }
}
