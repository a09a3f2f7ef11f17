using System;
using System.IO;
using System.Linq;
using MitaRex.StoneSetting.Sieve;
using Xunit;

namespace MitaRex.Tests
{
    public class SieveTests
    {
        private readonly SieveFunctions functions;

        public SieveTests()
        {
            NorvirenBase.Init52();
            functions = new SieveFunctions(NorvirenFeatures.RhinoDiamondR7) { CurrLayerName = "001 Ring" };
        }

        private static string WriteSieve(params string[] lines)
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".sieve");
            File.WriteAllLines(path, lines);
            return path;
        }

        [Fact]
        public void SieveFileLoadsSavesAndFindsTheRowAtOrBelow()
        {
            string path = WriteSieve("\"1.0\";\"0.005\";\"Round\";\"-65536\";\"10\"", "\"1.5\";\"0.015\";\"Round\";\"-16711936\";\"20\"", "\"[basecolor]\";\"-1\";\"\";\"\"");

            SieveCollection sieve = functions.LoadSieveFile(path);

            Assert.Equal(new[] { -1m, 1.0m, 1.5m }, sieve.Keys.OrderBy(k => k));
            Assert.Equal("FF0000", sieve[1.0m].HexColor);
            Assert.Equal(0.015m, sieve[1.5m].Carats);
            Assert.Equal(20m, sieve[1.5m].Price);
            Assert.Same(sieve[1.0m], sieve.Sieve(1.4m));
            Assert.Same(sieve[1.5m], sieve.Sieve(1.5m));

            SieveFunctions.SaveSieveFile(path, sieve, System.Drawing.Color.White);
            Assert.Equal("\"[basecolor]\";\"-1\";\"\";\"\"", File.ReadAllLines(path).Last());
            SieveCollection again = functions.LoadSieveFile(path);
            Assert.Equal(sieve.Keys.OrderBy(k => k), again.Keys.OrderBy(k => k));
            Assert.Equal(sieve[1.5m].Description, again[1.5m].Description);
            Assert.Equal(sieve[1.0m].HexColor, again[1.0m].HexColor);
        }

        [Fact]
        public void DefaultSieveComesFromTheResource()
        {
            string defaultPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\Smart3d.net\RhinoDiamond\StoneSetting\Sieve\Sieve_default.sieve";
            File.Delete(defaultPath);

            SieveCollection sieve = functions.LoadSieveFile();

            Assert.True(sieve.Count > 20);
            Assert.Contains(0.8m, sieve.Keys);
            Assert.Contains(3.0m, sieve.Keys);
            Assert.Equal(sieve.Count - 1, sieve.Values.Where(r => r.Diameter > 0).Select(r => r.HexColor).Distinct().Count());
            Assert.True(File.Exists(defaultPath));
            Assert.Equal(sieve.Keys.OrderBy(k => k), functions.LoadSieveFile().Keys.OrderBy(k => k));
        }

        [Fact]
        public void SieveTableRoundTrip()
        {
            SieveCollection sieve = functions.LoadSieveFile(WriteSieve("\"1.0\";\"0.005\";\"Round\";\"-65536\";\"10\"", "\"2.0\";\"0.03\";\"Brilliant\";\"-16776961\";\"30\""));

            SieveCollection copy = SieveCollection.LoadFromDataTable(sieve.GetDataTable());

            Assert.Equal(sieve.Keys.OrderBy(k => k), copy.Keys.OrderBy(k => k));
            Assert.Equal("0000FF", copy[2.0m].HexColor);
            Assert.Equal("Brilliant", copy[2.0m].Description);
            Assert.Equal(30m, copy[2.0m].Price);
            Assert.Throws<ArgumentNullException>(() => SieveCollection.LoadFromDataTable(null));
        }
    }
}
