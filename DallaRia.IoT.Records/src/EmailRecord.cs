/*
 * Holds an email's recipient, subject and body and renders them as a plain-text block.
 */
namespace DallaRia.IoT.Records
{
    using DallaRia.Common;

    public class EmailRecord : Record
    {
        public string To { get; set; }

        public string Subject { get; set; }

        public string Body { get; set; }

        public EmailRecord(string to, string subject, string body)
        {
            To = to;
            Subject = subject;
            Body = body;
        }

        public override string ToString()
        {
            string s = "";

            // Each part is added only when it has non-whitespace content, and the body follows a
            // blank line, e.g. To "a" and Body "hi" give "To: a\n\nhi\n" before TrimNull.
            if (!string.IsNullOrWhiteSpace(To))
                s += string.Format("To: {0}" + '\n', To);

            if (!string.IsNullOrWhiteSpace(Subject))
                s += string.Format("Subject: {0}" + '\n', Subject);

            if (!string.IsNullOrWhiteSpace(Body))
                s += string.Format("\n{0}" + '\n', Body);

            return s.TrimNull();
        }
    }
}
