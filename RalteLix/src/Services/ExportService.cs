/*
 * Exports all of a user's data to an Excel workbook and opens the system share sheet for it.
 * GetDataTables fetches the complete export from the API and builds three DataTables (matches,
 * visits and reviews), each paired with a sheet name. ExportAllToXls creates a workbook with
 * sheets named from those entries and fills each sheet from its table. It then writes the workbook
 * to a file under the documents folder and passes that file to Share.
 */
using RalteLix.Common.Communication;
using RalteLix.Common.Models.Tx;
using Microsoft.Extensions.Caching.Memory;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Syncfusion.XlsIO;
using RalteLix.Services.Interfaces;
using TinyMessenger;

namespace RalteLix.Services
{
    public class ExportService : ServiceBase, IExportService
    {
        private IVisitsService _visits;

        public ExportService(INavigationService navigation,
            IVisitsService visits,
            IMemoryCache cache,
            ICacheService offlineCache,
            IErrorService error,
            INetworkService network,
            IAuthenticationService authentication,
            IApiClientFactory apiClientFactory,
            ITinyMessengerHub messaging)
            : base(navigation, cache, offlineCache, error, network, authentication, apiClientFactory, messaging)
        {
            _visits = visits;
        }

        public async Task ExportAllToXls(int userId)
        {
            using (ExcelEngine excelEngine = new ExcelEngine())
            {
                IApplication application = excelEngine.Excel;
                // Setting this before Create makes new workbooks use the Excel 2016 xlsx format,
                // which matches the file extension used below.
                application.DefaultVersion = ExcelVersion.Excel2016;

                List<DataTableEntry> data = await this.GetDataTables(userId);
                // One worksheet is created per entry, named in order from the entries, so the name
                // lookup below finds each table's sheet. The names must be distinct.
                IWorkbook workbook = application.Workbooks.Create(data.Select(t => t.Name).ToArray());

                foreach (DataTableEntry entry in data)
                {
                    IWorksheet worksheet = workbook.Worksheets[entry.Name];
                    // Column names become the header row, starting at row 1, column 1, and the
                    // columns are then sized to their contents.
                    worksheet.ImportDataTable(entry.Data, true, 1, 1);
                    worksheet.UsedRange.AutofitColumns();
                }

                MemoryStream stream = new MemoryStream();
                workbook.SaveAs(stream);

                workbook.Close();

                // SaveAs leaves the position at the end, so without this rewind the read below
                // would copy nothing.
                stream.Position = 0;

                // The export always goes to a fixed name in Output under MyDocuments.
                // FileMode.Create overwrites the previous export, and CreateDirectory does nothing
                // if the folder exists.
                string outputDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Output");
                Directory.CreateDirectory(outputDir);

                string fileName = Path.Combine(outputDir, "ralteLix-data.xlsx");
                byte[] data2 = new byte[stream.Length];

                using (FileStream fileStream = new FileStream(fileName, FileMode.Create))
                {
                    using (stream)
                    {
                        // Copies the saved workbook bytes into data2, then disposes the memory
                        // stream as this using block ends.
                        stream.Read(data2, 0, (int)stream.Length);
                    }

                    int length = data2.Length;
                    fileStream.Write(data2, 0, length);
                }

                ShareFileRequest request = new ShareFileRequest
                {
                    Title = "ralteLix Data Export",
                    File = new ShareFile(fileName)
                };

                // By this point the file is fully written and closed, before the share sheet opens
                // it.
                await Share.RequestAsync(request);
            }
        }

        private async Task<List<DataTableEntry>> GetDataTables(int userId)
        {
            var exportedData = await this.Api.GetApiClient().ExportComplete(userId);
            // Matches are ordered newest first, visits by VisitType then ground name, and reviews
            // alphabetically by ground.
            var orderedMatches = exportedData.Matches.OrderByDescending(m => m.MatchDate);
            var orderedVisits = exportedData.Visits.OrderBy(v => v.VisitType).ThenBy(v => v.GroundName);
            var orderedReviews = exportedData.Reviews.OrderBy(r => r.GroundName);

            DataTable dataTable = new DataTable();

            // define columns of DataTable
            dataTable.Columns.Add("Match date", typeof(DateTime));
            dataTable.Columns.Add("Home team", typeof(string));
            dataTable.Columns.Add("Home goals", typeof(int));
            dataTable.Columns.Add("Away goals", typeof(int));
            dataTable.Columns.Add("Away team", typeof(string));
            dataTable.Columns.Add("Ground", typeof(string));
            dataTable.Columns.Add("Notes", typeof(string));

            foreach (MatchExport m in orderedMatches)
            {
                // Values are positional, so their order must match the columns defined above. A
                // value that cannot convert to its column type makes Rows.Add throw.
                dataTable.Rows.Add(new object[] {
                    m.MatchDate,
                    m.HomeTeam,
                    m.HomeGoals,
                    m.AwayGoals,
                    m.AwayTeam,
                    m.GroundName,
                    m.Description,
                });
            }

            DataTable dataTable2 = new DataTable();

            dataTable2.Columns.Add("Ground", typeof(string));
            dataTable2.Columns.Add("Visit type", typeof(string));

            foreach (VisitExport v in orderedVisits)
            {
                dataTable2.Rows.Add(new object[] {
                    v.GroundName,
                    v.VisitType
                });
            }

            DataTable dataTable3 = new DataTable();

            dataTable3.Columns.Add("Ground", typeof(string));
            dataTable3.Columns.Add("Rating", typeof(string));
            dataTable3.Columns.Add("Title", typeof(string));
            dataTable3.Columns.Add("Content", typeof(string));

            foreach (ReviewExport r in orderedReviews)
            {
                dataTable3.Rows.Add(new object[] {
                    r.GroundName,
                    r.Rating,
                    r.Title,
                    r.Review,
                });
            }

            // The entry names become the sheet names, and this order is the sheet order in the
            // workbook.
            return new List<DataTableEntry>
            {
                new DataTableEntry { Data = dataTable, Name = "Matches" },
                new DataTableEntry { Data = dataTable2, Name = "Visits" },
                new DataTableEntry { Data = dataTable3, Name = "Reviews" }
            };
        }
    }

    /// <summary>
    /// Pairs a DataTable with the name of the worksheet it is exported to.
    /// </summary>
    internal class DataTableEntry
    {
        public DataTable Data { get; set; }

        public string Name { get; set; }
    }
}
