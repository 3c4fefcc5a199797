// Stand-in for Plugin.ContactService: the phone's address book is read from the JSON file RALTELIX_CONTACTS_FILE names ([{"Name":..,"Number":..}]); no file means no contacts.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Plugin.ContactService.Shared;

namespace Plugin.ContactService.Shared
{
    public class Contact
    {
        public string Name { get; set; }
        public string Number { get; set; }
    }

    public interface IContactService
    {
        Task<IList<Contact>> GetContactListAsync();
    }
}

namespace Plugin.ContactService
{
    public static class CrossContactService
    {
        static readonly Lazy<IContactService> current = new Lazy<IContactService>(() => new FileContactService());

        public static IContactService Current => current.Value;
    }

    sealed class FileContactService : IContactService
    {
        // Read afresh on each call, as the phone's book would be.
        public Task<IList<Contact>> GetContactListAsync()
        {
            var path = Environment.GetEnvironmentVariable("RALTELIX_CONTACTS_FILE");
            if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
                return Task.FromResult<IList<Contact>>(new List<Contact>());
            var contacts = JsonConvert.DeserializeObject<List<Contact>>(File.ReadAllText(path)) ?? new List<Contact>();
            return Task.FromResult<IList<Contact>>(contacts);
        }
    }
}
