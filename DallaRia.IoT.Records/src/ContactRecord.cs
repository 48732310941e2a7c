/*
 * Wraps one vCard object from the Thought.vCards library and exposes its fields as flat string
 * properties. The contents start empty or are parsed from vCard text, and ExportToFile writes them
 * out as a vCard file. Every property reads and writes the same private vCard, so any change shows
 * up in a later export. Scalar fields go straight through to the vCard. Multi-valued parts
 * (emails, phones, websites, addresses, notes) work by type: a getter returns the first entry of
 * one kind, and a setter removes entries of that kind and adds one new entry. Address setters call
 * EnsureAddress first, so the home or work entry exists before a field is written.
 */
using System.IO;
using System.Linq;
using DallaRia.Common;
using Thought.vCards;

namespace DallaRia.IoT.Records
{
    public class ContactRecord : Record
    {
        /// <summary>
        /// The single vCard behind all properties; it is readonly, so it is fixed at construction
        /// and only changed in place afterwards.
        /// </summary>
        private readonly vCard _data;

        #region Constructors

        public ContactRecord()
        {
            _data = new vCard();
        }

        /// <summary>
        /// The text is parsed through a StringReader that is disposed once the vCard constructor
        /// returns, so parsing finishes inside that call. StringReader throws ArgumentNullException
        /// when text is null.
        /// </summary>
        public ContactRecord(string text)
        {
            using (var reader = new StringReader(text))
            {
                _data = new vCard(reader);
            }
        }

        #endregion Constructors

        #region Properties

        public string UniqueId
        {
            // Getters for the name and organization fields return the value after TrimNull, while
            // setters store the value unchanged.
            get => _data.UniqueId.TrimNull();
            set => _data.UniqueId = value;
        }

        public string ProductId
        {
            get => _data.ProductId.TrimNull();
            set => _data.ProductId = value;
        }

        public string NamePrefix
        {
            get => _data.NamePrefix.TrimNull();
            set => _data.NamePrefix = value;
        }

        public string FirstName
        {
            get => _data.GivenName.TrimNull();
            set => _data.GivenName = value;
        }

        public string LastName
        {
            get => _data.FamilyName.TrimNull();
            set => _data.FamilyName = value;
        }

        public string NameSuffix
        {
            get => _data.NameSuffix.TrimNull();
            set => _data.NameSuffix = value;
        }

        public string FormattedName
        {
            get => _data.FormattedName.TrimNull();
            set => _data.FormattedName = value;
        }

        public string Organization
        {
            get => _data.Organization.TrimNull();
            set => _data.Organization = value;
        }

        public string Role
        {
            get => _data.Role.TrimNull();
            set => _data.Role = value;
        }

        public string Title
        {
            get => _data.Title.TrimNull();
            set => _data.Title = value;
        }

        public string BirthDate
        {
            // Unlike the fields above, BirthDate is returned as stored, without TrimNull.
            get => _data.BirthDate;
            set => _data.BirthDate = value;
        }

        public string EmailPreferred
        {
            get
            {
                // Returns the address of the first email flagged preferred, or null when there is
                // none.
                var preferred =
                    _data.EmailAddresses.FirstOrDefault(e => e.IsPreferred);

                return preferred?.Address;
            }

            set
            {
                // ToList takes a snapshot so entries can be removed while looping; removing from
                // the live collection inside foreach would throw. Since every preferred entry is
                // removed and one preferred entry is added, exactly one preferred email remains
                // after the set.
                foreach (var email in _data.EmailAddresses.ToList())
                    if (email.IsPreferred)
                        _data.EmailAddresses.Remove(email);

                var emailAddr = new vCardEmailAddress(value,
                    vCardEmailAddressType.Internet, default(ItemType))
                {
                    IsPreferred = true
                };

                _data.EmailAddresses.Add(emailAddr);
            }
        }

        public string Email
        {
            get
            {
                // "Email" means the first non-preferred address. With preferred a and
                // non-preferred b and c, this returns b.
                var preferred = _data.EmailAddresses.FirstOrDefault(e => e.IsPreferred == false);
                return preferred?.Address;
            }

            set
            {
                // Continuing the example above, setting Email to d removes b and c, which leaves a
                // and d.
                foreach (var email in _data.EmailAddresses.ToList())
                    if (email.IsPreferred == false)
                        _data.EmailAddresses.Remove(email);

                _data.EmailAddresses.Add(new vCardEmailAddress(value,
                    vCardEmailAddressType.Internet, default(ItemType)));
            }
        }

        public string PhoneHome
        {
            get
            {
                // The lookup is left to the library's GetFirstChoice for the Home type, while the
                // setter below matches by exact PhoneType equality.
                var phone = _data.Phones.GetFirstChoice(vCardPhoneTypes.Home);
                return phone?.FullNumber;
            }

            set
            {
                // Removes every phone whose type equals Home, then adds one new Home phone. The
                // Cell, Work, Voice and Fax properties below follow the same pattern.
                foreach (var phone in _data.Phones.ToList())
                    if (phone.PhoneType == vCardPhoneTypes.Home)
                        _data.Phones.Remove(phone);

                _data.Phones.Add(new vCardPhone(value, vCardPhoneTypes.Home));
            }
        }

        public string PhoneCell
        {
            get
            {
                var phone = _data.Phones.GetFirstChoice(vCardPhoneTypes.Cell);
                return phone?.FullNumber;
            }

            set
            {
                foreach (var phone in _data.Phones.ToList())
                    if (phone.PhoneType == vCardPhoneTypes.Cell)
                        _data.Phones.Remove(phone);

                _data.Phones.Add(new vCardPhone(value, vCardPhoneTypes.Cell));
            }
        }

        public string PhoneWork
        {
            get
            {
                var phone = _data.Phones.GetFirstChoice(vCardPhoneTypes.Work);
                return phone?.FullNumber;
            }

            set
            {
                foreach (var phone in _data.Phones.ToList())
                    if (phone.PhoneType == vCardPhoneTypes.Work)
                        _data.Phones.Remove(phone);

                _data.Phones.Add(new vCardPhone(value, vCardPhoneTypes.Work));
            }
        }

        public string PhoneVoice
        {
            get
            {
                var phone = _data.Phones.GetFirstChoice(vCardPhoneTypes.Voice);
                return phone?.FullNumber;
            }

            set
            {
                foreach (var phone in _data.Phones.ToList())
                    if (phone.PhoneType == vCardPhoneTypes.Voice)
                        _data.Phones.Remove(phone);

                _data.Phones.Add(new vCardPhone(value, vCardPhoneTypes.Voice));
            }
        }

        public string FaxWork
        {
            get
            {
                // FaxWork matches on the Fax type alone; no Work type is involved.
                var phone = _data.Phones.GetFirstChoice(vCardPhoneTypes.Fax);
                return phone?.FullNumber;
            }

            set
            {
                foreach (var phone in _data.Phones.ToList())
                    if (phone.PhoneType == vCardPhoneTypes.Fax)
                        _data.Phones.Remove(phone);

                _data.Phones.Add(new vCardPhone(value, vCardPhoneTypes.Fax));
            }
        }

        public string WebsitePersonal
        {
            get
            {
                var website = _data.Websites.GetFirstChoice(vCardWebsiteTypes.Personal);
                return website?.Url;
            }
            set
            {
                // Uses the same snapshot-then-remove pattern as the phone setters.
                foreach (var website in _data.Websites.ToList())
                    if (website.WebsiteType == vCardWebsiteTypes.Personal)
                        _data.Websites.Remove(website);

                _data.Websites.Add(new vCardWebsite(value, vCardWebsiteTypes.Personal));
            }
        }

        public string WebsiteWork
        {
            get
            {
                var website = _data.Websites.GetFirstChoice(vCardWebsiteTypes.Work);
                return website?.Url;
            }
            set
            {
                // Walks backward by index instead of taking a snapshot. Going from Count-1 down
                // means RemoveAt only shifts entries that have already been visited. Example: with
                // Work entries at 1 and 2 out of three, i=2 removes one, i=1 removes the other,
                // and i=0 is kept.
                for (var i = _data.Websites.Count - 1; i >= 0; i -= 1)
                    if (_data.Websites[i].WebsiteType == vCardWebsiteTypes.Work)
                        _data.Websites.RemoveAt(i);

                _data.Websites.Add(new vCardWebsite(value, vCardWebsiteTypes.Work));
            }
        }

        public string AddressHomeStreet
        {
            // Returns null when no Home address exists; reading never creates one.
            get { return AddressHome?.Street; }
            set
            {
                // EnsureAddress must run first, otherwise AddressHome could be null and the
                // assignment would throw NullReferenceException.
                EnsureAddress(vCardDeliveryAddressTypes.Home);
                AddressHome.Street = value;
            }
        }

        public string AddressHomeCity
        {
            get { return AddressHome?.City; }
            set
            {
                EnsureAddress(vCardDeliveryAddressTypes.Home);
                AddressHome.City = value;
            }
        }

        public string AddressHomeRegion
        {
            get { return AddressHome?.Region; }
            set
            {
                EnsureAddress(vCardDeliveryAddressTypes.Home);
                AddressHome.Region = value;
            }
        }

        public string AddressHomePostalCode
        {
            get { return AddressHome?.PostalCode; }
            set
            {
                EnsureAddress(vCardDeliveryAddressTypes.Home);
                AddressHome.PostalCode = value;
            }
        }

        public string AddressHomeCountry
        {
            get { return AddressHome?.Country; }
            set
            {
                EnsureAddress(vCardDeliveryAddressTypes.Home);
                AddressHome.Country = value;
            }
        }

        /// <summary>
        /// Picks the first delivery address whose AddressType contains Home. An address tagged both
        /// Home and Work backs both groups of properties, so a home write can change the work
        /// values.
        /// </summary>
        private vCardDeliveryAddress AddressHome => _data.DeliveryAddresses.FirstOrDefault(adr => adr.AddressType.Contains(vCardDeliveryAddressTypes.Home));

        public string AddressWorkStreet
        {
            get { return AddressWork?.Street; }
            set
            {
                // Needed before the assignment for the same reason as the home setters; the entry
                // is created with only the Work tag.
                EnsureAddress(vCardDeliveryAddressTypes.Work);
                AddressWork.Street = value;
            }
        }

        public string AddressWorkCity
        {
            get { return AddressWork?.City; }
            set
            {
                EnsureAddress(vCardDeliveryAddressTypes.Work);
                AddressWork.City = value;
            }
        }

        public string AddressWorkRegion
        {
            get { return AddressWork?.Region; }
            set
            {
                EnsureAddress(vCardDeliveryAddressTypes.Work);
                AddressWork.Region = value;
            }
        }

        public string AddressWorkPostalCode
        {
            get { return AddressWork?.PostalCode; }
            set
            {
                EnsureAddress(vCardDeliveryAddressTypes.Work);
                AddressWork.PostalCode = value;
            }
        }

        public string AddressWorkCountry
        {
            get { return AddressWork?.Country; }
            set
            {
                EnsureAddress(vCardDeliveryAddressTypes.Work);
                AddressWork.Country = value;
            }
        }

        /// <summary>
        /// Works like AddressHome but matches the Work tag.
        /// </summary>
        private vCardDeliveryAddress AddressWork => _data.DeliveryAddresses.FirstOrDefault(adr => adr.AddressType.Contains(vCardDeliveryAddressTypes.Work));

        public string Note
        {
            // Returns the text of the first note, or null when there are no notes.
            get { return _data.Notes.FirstOrDefault()?.Text; }
            set
            {
                // Clear followed by Add leaves exactly one note, so any other notes that were
                // parsed are dropped.
                _data.Notes.Clear();
                _data.Notes.Add(value);
            }
        }

        #endregion Properties

        /// <summary>
        /// File.CreateText creates or overwrites the file at path. Disposing the writer at the end
        /// of the using block flushes and closes it after vCardStandardWriter has written the card.
        /// </summary>
        public void ExportToFile(string path, bool ignoreCommas)
        {
            using (var stream = File.CreateText(path))
            {
                var writer = new vCardStandardWriter();
                // When ignoreCommas is false, the writer's default options are used.
                if (ignoreCommas)
                    writer.Options = vCardStandardWriterOptions.IgnoreCommas;

                writer.Write(_data, stream);
            }
        }

        private void EnsureAddress(vCardDeliveryAddressTypes type)
        {
            // Uses the same Contains test as AddressHome and AddressWork, so an entry this finds
            // is one the getters will return.
            var isPresent = _data.DeliveryAddresses.Any(adr => adr.AddressType.Contains(type));
            if (!isPresent)
            {
                // An empty address tagged only with the requested type is added only when none
                // exists, so repeated setter calls keep filling the same entry.
                var newAddress = new vCardDeliveryAddress();
                newAddress.AddressType.Add(type);
                _data.DeliveryAddresses.Add(newAddress);
            }
        }
    }
}
