namespace DallaRia.IoT.Records
{
    /// <summary>A record that holds text in a language and an encoding.</summary>
    public interface ITextRecord
    {
        string Text { get; }

        string Language { get; }

        EncodingType Encoding { get; }
    }

    /// <summary>A record that holds a URI.</summary>
    public interface IUriRecord
    {
        System.Uri Uri { get; }
    }

    /// <summary>A record that holds a web link.</summary>
    public interface IUrlRecord
    {
    }
}
