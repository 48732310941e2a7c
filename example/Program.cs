/*
 * Prints each argument as the record that Record.FromText builds from it, with that record's
 * value, then lists the attached NFC readers; a licence check that refuses the reader list is
 * reported on the console instead of ending the program.
 */
using System;
using System.Linq;
using DallaRia.Common.Licensing;
using DallaRia.IoT.Records;
using DallaRia.Nfc.Devices;

namespace DallaRia.Example
{
    /// <summary>
    /// Turns each argument into a record, then lists the attached NFC readers.
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("Usage: dotnet run --project example -- <text> [<text> ...]");
            }

            foreach (string text in args)
            {
                Record record = Record.FromText(text);
                // The first type test that matches picks the value: a website record shows its
                // URL, a URI record its URI string, and any other record its text.
                string value = record is WebsiteRecord website ? website.Url
                    : record is UriRecord uri ? uri.UriString
                    : record.AsText();
                Console.WriteLine($"{record.GetType().Name}: {value}");
            }

            try
            {
                // A licence refusal raised while DeviceManager is first set up arrives as a
                // TypeInitializationException around the LicenseException; only that case is
                // caught below, and any other exception leaves Main.
                var devices = DeviceManager.Instance.GetDevices().ToList();
                Console.WriteLine(devices.Count == 0 ? "No NFC reader is attached." : "NFC readers:");
                devices.ForEach(device => Console.WriteLine($"  {device}"));
            }
            catch (TypeInitializationException ex) when (ex.InnerException is LicenseException licence)
            {
                Console.WriteLine($"NFC readers: refused by the licence check ({licence.Caption}: {licence.Message})");
            }
        }
    }
}
