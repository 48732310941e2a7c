// Stand-in for Thought.vCards, the vCard library that ContactRecord was written against, which no
// registry serves. It keeps a card's fields in its own objects, with only the members ContactRecord
// calls, and hands the reading and writing of vCard text on to the served package
// FolkerKinzel.VCards.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FolkerKinzel.VCards;
using FolkerKinzel.VCards.Enums;
using FolkerKinzel.VCards.Models;
using FolkerKinzel.VCards.Models.Properties;
using FolkerKinzel.VCards.Models.Properties.Parameters;

namespace Thought.vCards
{
    public enum ItemType
    {
        Unspecified = 0
    }

    public enum vCardEmailAddressType
    {
        Internet = 0
    }

    [Flags]
    public enum vCardPhoneTypes
    {
        Default = 0,
        Home = 1,
        Work = 2,
        Cell = 4,
        Voice = 8,
        Fax = 16
    }

    [Flags]
    public enum vCardWebsiteTypes
    {
        Default = 0,
        Personal = 1,
        Work = 2
    }

    public enum vCardDeliveryAddressTypes
    {
        Home,
        Work
    }

    [Flags]
    public enum vCardStandardWriterOptions
    {
        Default = 0,
        IgnoreCommas = 1
    }

    public class vCardEmailAddress
    {
        /// <summary>
        /// The email type and item type are dropped in this stub and the class has no EmailType
        /// member, whereas Thought.vCards keeps the email type given here on the address.
        /// </summary>
        public vCardEmailAddress(string address, vCardEmailAddressType emailType, ItemType itemType)
        {
            Address = address;
        }

        public string Address { get; set; }
        public bool IsPreferred { get; set; }
    }

    public class vCardPhone
    {
        public vCardPhone(string fullNumber, vCardPhoneTypes phoneType)
        {
            FullNumber = fullNumber;
            PhoneType = phoneType;
        }

        public string FullNumber { get; set; }
        public vCardPhoneTypes PhoneType { get; set; }
    }

    public class vCardWebsite
    {
        public vCardWebsite(string url, vCardWebsiteTypes websiteType)
        {
            Url = url;
            WebsiteType = websiteType;
        }

        public string Url { get; set; }
        public vCardWebsiteTypes WebsiteType { get; set; }
    }

    public class vCardDeliveryAddress
    {
        public List<vCardDeliveryAddressTypes> AddressType { get; } = new List<vCardDeliveryAddressTypes>();
        public string Street { get; set; }
        public string City { get; set; }
        public string Region { get; set; }
        public string PostalCode { get; set; }
        public string Country { get; set; }
    }

    public class vCardNote
    {
        public vCardNote(string text)
        {
            Text = text;
        }

        public string Text { get; set; }
    }

    public class vCardPhoneCollection : List<vCardPhone>
    {
        /// <summary>The first phone whose type includes all of the given flags, or null.</summary>
        public vCardPhone GetFirstChoice(vCardPhoneTypes phoneType)
        {
            return this.FirstOrDefault(p => (p.PhoneType & phoneType) == phoneType);
        }
    }

    public class vCardWebsiteCollection : List<vCardWebsite>
    {
        /// <summary>The first website whose type includes all of the given flags, or null.</summary>
        public vCardWebsite GetFirstChoice(vCardWebsiteTypes websiteType)
        {
            return this.FirstOrDefault(w => (w.WebsiteType & websiteType) == websiteType);
        }
    }

    public class vCardNoteCollection : List<vCardNote>
    {
        public void Add(string text)
        {
            Add(new vCardNote(text));
        }
    }

    public class vCard
    {
        public vCard()
        {
        }

        /// <summary>Reads the first card of the vCard text (2.1, 3.0 or 4.0).</summary>
        public vCard(TextReader input)
        {
            VCard card = Vcf.Parse(input.ReadToEnd()).FirstOrDefault();
            if (card == null)
                throw new InvalidDataException("The text holds no vCard.");

            ContactIDProperty uid = card.ContactID;
            if (uid != null)
                UniqueId = uid.Value.String ?? uid.Value.Guid?.ToString() ?? uid.Value.Uri?.ToString();
            ProductId = card.ProductID?.Value;

            Name name = card.NameViews?.FirstOrDefault()?.Value;
            if (name != null)
            {
                NamePrefix = Join(name.Prefixes);
                GivenName = Join(name.Given);
                FamilyName = Join(name.Surnames);
                NameSuffix = Join(name.Suffixes);
            }

            FormattedName = First(card.DisplayNames);
            Organization = card.Organizations?.FirstOrDefault()?.Value.Name;
            Role = First(card.Roles);
            Title = First(card.Titles);
            DateAndOrTime birthDate = card.BirthDayViews?.FirstOrDefault()?.Value;
            if (birthDate != null)
                BirthDate = birthDate.DateOnly?.ToString("yyyy-MM-dd") ?? birthDate.String;

            foreach (TextProperty email in Items(card.EMails))
                EmailAddresses.Add(new vCardEmailAddress(email.Value, vCardEmailAddressType.Internet, default(ItemType)) { IsPreferred = email.Parameters.Preference == 1 });
            foreach (TextProperty phone in Items(card.Phones))
                Phones.Add(new vCardPhone(phone.Value, ToPhoneTypes(phone.Parameters)));
            foreach (TextProperty url in Items(card.Urls))
                Websites.Add(new vCardWebsite(url.Value, (vCardWebsiteTypes)ToClasses(url.Parameters.PropertyClass)));
            foreach (AddressProperty adr in Items(card.Addresses))
            {
                var address = new vCardDeliveryAddress
                {
                    Street = Join(adr.Value.Street),
                    City = Join(adr.Value.Locality),
                    Region = Join(adr.Value.Region),
                    PostalCode = Join(adr.Value.PostalCode),
                    Country = Join(adr.Value.Country)
                };
                int classes = ToClasses(adr.Parameters.PropertyClass);
                if ((classes & 1) != 0)
                    address.AddressType.Add(vCardDeliveryAddressTypes.Home);
                if ((classes & 2) != 0)
                    address.AddressType.Add(vCardDeliveryAddressTypes.Work);
                DeliveryAddresses.Add(address);
            }
            foreach (TextProperty note in Items(card.Notes))
                Notes.Add(note.Value);
        }

        public string UniqueId { get; set; }
        public string ProductId { get; set; }
        public string NamePrefix { get; set; }
        public string GivenName { get; set; }
        public string FamilyName { get; set; }
        public string NameSuffix { get; set; }
        public string FormattedName { get; set; }
        public string Organization { get; set; }
        public string Role { get; set; }
        public string Title { get; set; }
        public string BirthDate { get; set; }

        public List<vCardEmailAddress> EmailAddresses { get; } = new List<vCardEmailAddress>();
        public vCardPhoneCollection Phones { get; } = new vCardPhoneCollection();
        public vCardWebsiteCollection Websites { get; } = new vCardWebsiteCollection();
        public List<vCardDeliveryAddress> DeliveryAddresses { get; } = new List<vCardDeliveryAddress>();
        public vCardNoteCollection Notes { get; } = new vCardNoteCollection();

        /// <summary>Builds the FolkerKinzel.VCards card that holds this card's fields.</summary>
        internal VCard ToVCard()
        {
            VCardBuilder builder = VCardBuilder.Create(setContactID: false, setCreated: false);
            if (!string.IsNullOrEmpty(UniqueId))
                builder.ContactID.Set(UniqueId);
            if (!string.IsNullOrEmpty(ProductId))
                builder.ProductID.Set(ProductId);
            builder.NameViews.Add(NameBuilder.Create().AddPrefix(NamePrefix ?? "").AddGiven(GivenName ?? "")
                .AddSurname(FamilyName ?? "").AddSuffix(NameSuffix ?? "").Build());
            if (!string.IsNullOrEmpty(FormattedName))
                builder.DisplayNames.Add(FormattedName);
            if (!string.IsNullOrEmpty(Organization))
                builder.Organizations.Add(Organization);
            if (!string.IsNullOrEmpty(Role))
                builder.Roles.Add(Role);
            if (!string.IsNullOrEmpty(Title))
                builder.Titles.Add(Title);
            if (!string.IsNullOrEmpty(BirthDate))
                builder.BirthDayViews.Add(DateOnly.TryParse(BirthDate, System.Globalization.CultureInfo.InvariantCulture, out DateOnly date)
                    ? DateAndOrTime.Create(date) : DateAndOrTime.Create(BirthDate));
            foreach (vCardEmailAddress email in EmailAddresses.Where(e => !string.IsNullOrEmpty(e.Address)))
                builder.EMails.Add(email.Address, p => { p.EMailType = "INTERNET"; if (email.IsPreferred) p.Preference = 1; });
            foreach (vCardPhone phone in Phones.Where(p => !string.IsNullOrEmpty(p.FullNumber)))
                builder.Phones.Add(phone.FullNumber, p => FromPhoneTypes(phone.PhoneType, p));
            foreach (vCardWebsite site in Websites.Where(w => !string.IsNullOrEmpty(w.Url)))
                builder.Urls.Add(site.Url, p => p.PropertyClass = FromClasses((int)site.WebsiteType));
            foreach (vCardDeliveryAddress adr in DeliveryAddresses)
            {
                Address value = AddressBuilder.Create().AddStreet(adr.Street ?? "").AddLocality(adr.City ?? "")
                    .AddRegion(adr.Region ?? "").AddPostalCode(adr.PostalCode ?? "").AddCountry(adr.Country ?? "").Build();
                int classes = (adr.AddressType.Contains(vCardDeliveryAddressTypes.Home) ? 1 : 0) | (adr.AddressType.Contains(vCardDeliveryAddressTypes.Work) ? 2 : 0);
                builder.Addresses.Add(value, p => p.PropertyClass = FromClasses(classes));
            }
            foreach (vCardNote note in Notes.Where(n => !string.IsNullOrEmpty(n.Text)))
                builder.Notes.Add(note.Text);
            return builder.VCard;
        }

        private static IEnumerable<T> Items<T>(IEnumerable<T> items) where T : class
        {
            return items == null ? Enumerable.Empty<T>() : items.Where(i => i != null);
        }

        private static string First(IEnumerable<TextProperty> items)
        {
            return items?.FirstOrDefault(i => i != null)?.Value;
        }

        private static string Join(IEnumerable<string> parts)
        {
            return parts == null || !parts.Any() ? null : string.Join(" ", parts);
        }

        // Home is bit 1 and Work bit 2, as in vCardPhoneTypes and vCardWebsiteTypes.
        private static int ToClasses(PCl? classes)
        {
            return classes == null ? 0 : (classes.Value.HasFlag(PCl.Home) ? 1 : 0) | (classes.Value.HasFlag(PCl.Work) ? 2 : 0);
        }

        private static PCl? FromClasses(int classes)
        {
            PCl? result = null;
            if ((classes & 1) != 0) result = PCl.Home;
            if ((classes & 2) != 0) result = (result ?? 0) | PCl.Work;
            return result;
        }

        private static vCardPhoneTypes ToPhoneTypes(ParameterSection parameters)
        {
            var types = (vCardPhoneTypes)ToClasses(parameters.PropertyClass);
            Tel tel = parameters.PhoneType ?? 0;
            if (tel.HasFlag(Tel.Cell)) types |= vCardPhoneTypes.Cell;
            if (tel.HasFlag(Tel.Voice)) types |= vCardPhoneTypes.Voice;
            if (tel.HasFlag(Tel.Fax)) types |= vCardPhoneTypes.Fax;
            return types;
        }

        private static void FromPhoneTypes(vCardPhoneTypes types, ParameterSection parameters)
        {
            parameters.PropertyClass = FromClasses((int)types);
            Tel? tel = null;
            if (types.HasFlag(vCardPhoneTypes.Cell)) tel = Tel.Cell;
            if (types.HasFlag(vCardPhoneTypes.Voice)) tel = (tel ?? 0) | Tel.Voice;
            if (types.HasFlag(vCardPhoneTypes.Fax)) tel = (tel ?? 0) | Tel.Fax;
            parameters.PhoneType = tel;
        }
    }

    public class vCardStandardWriter
    {
        public vCardStandardWriterOptions Options { get; set; }

        /// <summary>
        /// Writes the card as vCard 4.0 text. With IgnoreCommas, commas in values are written as they
        /// are instead of escaped.
        /// </summary>
        public void Write(vCard card, TextWriter output)
        {
            string text = Vcf.AsString(new[] { card.ToVCard() }, VCdVersion.V4_0, options: VcfOpts.Default & ~VcfOpts.UpdateTimeStamp);
            if (Options.HasFlag(vCardStandardWriterOptions.IgnoreCommas))
                text = text.Replace("\\,", ",");
            output.Write(text);
        }
    }
}
