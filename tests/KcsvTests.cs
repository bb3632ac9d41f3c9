using Xunit;

namespace ElonaBackup.Tests
{
    public class KcsvTests : System.IDisposable
    {
        private readonly string path = System.IO.Path.GetTempFileName();

        public void Dispose()
        {
            System.IO.File.Delete(path);
        }

        private TelriRa.SelnofenCSV Load(params string[] lines)
        {
            System.IO.File.WriteAllLines(path, lines);
            TelriRa.SelnofenCSV csv = new TelriRa.SelnofenCSV();
            csv.Load(path);
            return csv;
        }

        [Fact]
        public void LoadsSetsSavesAndLoadsAgain()
        {
            TelriRa.SelnofenCSV csv = Load("#format,kcsv", "#option,Title:\"a:b\"", "#column,Name,Level", "putit,3", "yeek");
            Assert.Equal(2, csv.GetRowCount());
            Assert.Equal("putit", csv.GetData(0, "NAME"));
            Assert.Equal("3", csv.GetData(0, 1));
            Assert.Equal("", csv.GetData(1, "level"));
            Assert.Equal("a:b", csv.GetOption("title"));

            csv.SetData(1, "Home", "north");
            // The new column reaches past the end of the shorter first row.
            Assert.Equal("", csv.GetData(0, "home"));
            csv.SetOption("Title", "c");
            csv.Save(path);

            TelriRa.SelnofenCSV again = new TelriRa.SelnofenCSV();
            again.Load(path);
            Assert.Equal("north", again.GetData(1, "home"));
            Assert.Equal("yeek", again.GetData(1, "Name"));
            Assert.Equal("c", again.GetOption("Title"));
            Assert.Equal("Title", again.GetOption(0));
        }

        [Fact]
        public void UnknownCellsReadEmptyAndHeadersAfterDataAreSkipped()
        {
            TelriRa.SelnofenCSV csv = Load("#column,Name", "putit", "#column,Late", "yeek");
            Assert.Equal(2, csv.GetRowCount());
            Assert.Equal("yeek", csv.GetData(1, "name"));
            Assert.Equal("", csv.GetData(0, "late"));
            Assert.Equal("", csv.GetData(5, "name"));
        }

        [Fact]
        public void ShowEverythingPrintsWhatSaveWrites()
        {
            TelriRa.SelnofenCSV csv = Load("#format,kcsv", "#option,Title:\"x\"", "#column,Name,Level", "putit,3");
            System.IO.StringWriter console = new System.IO.StringWriter();
            System.IO.TextWriter stdout = System.Console.Out;
            System.Console.SetOut(console);
            try
            {
                csv.ShowEverything();
            }
            finally
            {
                System.Console.SetOut(stdout);
            }
            csv.Save(path);
            Assert.Equal(System.IO.File.ReadAllText(path), console.ToString());
        }
    }
}
