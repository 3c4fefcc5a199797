/*
 * Declares reading the phone's contacts as Friend lists, asking for and checking the contacts
 * permission, cleaning up numbers, inviting by number, and a paged contact search.
 */
using RalteLix.Common.Models.Tx;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RalteLix.Services.Interfaces
{
    public interface IContactsService
    {
        Task<List<Friend>> UserContacts(bool forceRefresh);

        Task<bool> RequestAccessPhoneContacts();

        Task<bool> CanAccessPhoneContacts();

        string SanitizedNumber(string input);

        bool UserContactsAvailable();

        Task<bool> InviteFriend(string number);

        Task<List<Friend>> SearchContacts(bool forceRefresh, string filter, int skip, int take);
    }
}
