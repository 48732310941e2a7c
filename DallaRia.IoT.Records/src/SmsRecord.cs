/*
 * Plain data record pairing a phone number with a message body; it adds no behaviour beyond its
 * base class.
 */
namespace DallaRia.IoT.Records
{
    public class SmsRecord : Record
    {
        #region Properties
        public string Number { get; set; }

        public string Body { get; set; }
        #endregion

        #region Constructors
        public SmsRecord(string number, string body)
        {
            Number = number;
            Body = body;
        }
        #endregion
    }
}
