/*
 * Converts Avaya SDK contacts, with their phone and email fields, into flat app objects.
 * AppContact reads the Value of each SDK contact field into a plain property. It maps the phone
 * and email collections element by element through AppContactPhone and AppContactEmail, and each
 * of those copies its fields and keeps its SDK object for ToSdk. Every class offers FromSDK, which
 * returns null for a null input, and a parameterless constructor for an unbound instance.
 */
using Avaya.ClientServices;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace AuraPlugin.Types.Cls.sdk_classes
{
    public class AppContactPhone
    {
        public string PhoneNumber { get; set; }
        public string Category { get; set; }
        public bool IsDefault { get; set; }

        #region sdk
        private ContactPhoneField _sdkObj;

        public AppContactPhone()
        {
        }

        /// <summary>
        /// Requires a non-null field, because it reads the field directly; FromSDK screens out
        /// null.
        /// </summary>
        public AppContactPhone(ContactPhoneField sdkObj)
        {
            _sdkObj = sdkObj;
            PhoneNumber = sdkObj.PhoneNumber;
            Category = sdkObj.Category;
            IsDefault = sdkObj.IsDefault;
        }
        public static AppContactPhone FromSDK(ContactPhoneField sdkObj)
        {
            if (sdkObj == null) { return null; };
            return new AppContactPhone(sdkObj);
        }

        public ContactPhoneField ToSdk() { return _sdkObj; }
        #endregion
    }

    public class AppContactEmail
    {
        public string Email { get; set; }
        public string Label { get; set; }

        #region sdk
        private ContactEmailAddressField _sdkObj;

        public AppContactEmail()
        {
        }

        public AppContactEmail(ContactEmailAddressField sdkObj)
        {
            _sdkObj = sdkObj;
            // The SDK field's Address is exposed under the name Email.
            Email = sdkObj.Address;
            Label = sdkObj.Label;
        }
        public static AppContactEmail FromSDK(ContactEmailAddressField sdkObj)
        {
            if (sdkObj == null) { return null; };
            return new AppContactEmail(sdkObj);
        }

        public ContactEmailAddressField ToSdk() { return _sdkObj; }
        #endregion
    }
    public class AppContact
    {
        /// <summary>
        /// Starts as an empty list, so a contact built without an SDK object has no sources rather
        /// than null. The SDK constructor replaces it with the SDK's ContactSources.
        /// </summary>
        public IList<ContactSourceType> Sources { get; set; } = new List<ContactSourceType>();
        
        public string UniqueAddressForMatching { get; set; }
        public string DisplayName { get; set; }
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string LastName { get; set; }
        /// <summary>
        /// Stays null unless the contact is built from an SDK contact. When it is, the list holds
        /// one entry per SDK phone field, in the order the SDK enumerates them.
        /// </summary>
        public List<AppContactPhone> PhoneNumbers { get; set; }
        public List<AppContactEmail> EmailAddresses { get; set; }
        public string Title { get; set; }
        public string Manager { get; set; }
        public string Department { get; set; }
        public string Company { get; set; }
        public string Location { get; set; }
        public string StreetAddress { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Country { get; set; }
        public string PostalCode { get; set; }
        public string Notes { get; set; }
        public bool IsFavorite { get; set; }
        public bool IsVip { get; set; }

        #region sdk
        private Contact _sdkObj;

        public AppContact()
        {
        }

        public AppContact(Contact sdkObj)
        {

            // This constructor tolerates null and yields an empty contact, so new AppContact(null)
            // and FromSDK(null) differ: the first gives an object, the second gives null.
            if (sdkObj != null)
            {
                _sdkObj = sdkObj;
                UniqueAddressForMatching = _sdkObj.UniqueAddressForMatching;
                DisplayName = _sdkObj.DisplayName.Value;
                FirstName = _sdkObj.FirstName.Value;
                MiddleName = _sdkObj.MiddleName.Value;
                LastName = _sdkObj.LastName.Value;
                // Each SDK phone field goes through FromSDK, so a null entry becomes a null
                // element rather than being skipped. The result is a new list, so later SDK
                // changes do not appear; emails are handled the same way.
                PhoneNumbers = _sdkObj.PhoneNumbers.Values.Select(AppContactPhone.FromSDK).ToList();
                EmailAddresses = _sdkObj.EmailAddresses.Values.Select(AppContactEmail.FromSDK).ToList();
                Title = _sdkObj.Title.Value;
                Manager = _sdkObj.Manager.Value;
                Department = _sdkObj.Department.Value;
                Company = _sdkObj.Company.Value;
                Location = _sdkObj.Location.Value;
                StreetAddress = _sdkObj.StreetAddress.Value;
                City = _sdkObj.City.Value;
                State = _sdkObj.State.Value;
                Country = _sdkObj.Country.Value;
                PostalCode = _sdkObj.PostalCode.Value;
                Notes = _sdkObj.Notes.Value;
                Sources = _sdkObj.ContactSources;
                IsFavorite = _sdkObj.IsFavorite.Value;
                IsVip = _sdkObj.IsVip.Value;
            }

        }
        public static AppContact FromSDK(Contact sdkObj)
        {
            if (sdkObj == null) { return null; };
            return new AppContact(sdkObj);
        }

        public Contact ToSdk() { return _sdkObj; }
        #endregion
    }
}
