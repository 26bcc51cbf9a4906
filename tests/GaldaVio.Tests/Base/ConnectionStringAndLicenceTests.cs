using System;
using GaldaVio.Base;
using Xunit;

namespace GaldaVioTests
{
    public class ConnectionStringAndLicenceTests
    {
        [Fact]
        public void ConnectionStringIsReadAndWrittenAsTheDatabaseOpenUsesIt()
        {
            // The password holds an "=", so only the first "=" in each pair splits key from value.
            // Key lookup ignores case, as the "PWD" lookup shows.
            ConnectionString cs = new ConnectionString("server=127.0.0.1,5432;database=Event1;uid=sitiming;pwd=p=w");
            Assert.True(cs.IsSet);
            Assert.Equal("127.0.0.1,5432", cs.GetValue("server"));
            Assert.Equal("p=w", cs.GetValue("PWD"));
            // A key that is not present gives null rather than throwing.
            Assert.Null(cs.GetValue("timeout"));
            // ToString writes the pairs back in the order they were read.
            Assert.Equal("server=127.0.0.1,5432;database=Event1;uid=sitiming;pwd=p=w", cs.ToString());

            // Creating or dropping a database connects without it, as Database does.
            ConnectionString noDatabase = new ConnectionString(cs.ToString());
            noDatabase.Remove("database");
            Assert.False(noDatabase.ContainsKey("database"));
            Assert.Equal("server=127.0.0.1,5432;uid=sitiming;pwd=p=w", noDatabase.ToString());

            ConnectionString built = new ConnectionString();
            Assert.False(built.IsSet);
            built.Add("server", "db,1433");
            built.Add("database", "Club");
            Assert.Equal("server=db,1433;database=Club", built.ToString());
            // Parsing the built string and writing it again gives the same text.
            Assert.Equal(built.ToString(), new ConnectionString(built.ToString()).ToString());
        }

        [Fact]
        public void LicenceDetailsRefusesAKey()
        {
            LicenceDetails licence = new LicenceDetails("Test Club", "ABCDE-FGHIJ-KLMNO-PQRST-UVWXY-Z0123-4567");
            Assert.Equal("Test Club", licence.Club);
            Assert.Equal("ABCDE-FGHIJ-KLMNO-PQRST-UVWXY-Z0123-4567", licence.Key);
            // This key is expected to be refused: there is no expiry, no product is licensed and
            // the product detail is empty.
            Assert.False(licence.IsValidLicence);
            Assert.Null(licence.Expiry);
            foreach (LicenceDetails.Products product in Enum.GetValues(typeof(LicenceDetails.Products)))
            {
                Assert.False(licence.LicensedProduct(product));
            }
            Assert.Equal(string.Empty, licence.ProductDetail);
        }
    }
}
