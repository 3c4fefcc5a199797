/*
 * Declares avatar image sources by avatar id in several sizes or states, a fallback that also
 * takes the user id, and the upload of raw image bytes returning a string.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

namespace RalteLix.Services.Interfaces
{
    public interface IAvatarService
    {
        ImageSource ProfileImage(string avatarid);

        ImageSource ProfileImageIfEditing(string avatarid);

        ImageSource LargeProfileImage(string avatarid);

        ImageSource BestFallbackProfileImage(string avatarid, int userId);

        Task<string> UploadAvatar(byte[] data);
    }
}
