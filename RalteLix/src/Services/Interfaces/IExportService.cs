/*
 * Declares one call that exports everything for a user id to XLS.
 */
using System.Threading.Tasks;

namespace RalteLix.Services.Interfaces
{
    public interface IExportService
    {
        Task ExportAllToXls(int userId);
    }
}
