using ICON_BIM_Desktop.Common;
using ICON_BIM_Desktop.Model;
using System;
using Xunit;

namespace ICON_BIM_Desktop.Tests
{
    public class RuleTests
    {
        [Fact]
        public void StoredPasswordIsEncryptedAndEmptyStaysEmpty()
        {
            string stored = Encryption.EncryptStringAES("p@ss wörd", "secret");

            Assert.NotEqual(stored, Encryption.EncryptStringAES("p@ss wörd", "secret"));
            Assert.Equal("p@ss wörd", Encryption.DecryptStringAES(stored, "secret"));
            Assert.ThrowsAny<Exception>(() => Encryption.DecryptStringAES(stored, "other secret"));
            Assert.Equal(string.Empty, Encryption.EncryptStringAES(string.Empty, "secret"));
            Assert.Equal(string.Empty, Encryption.DecryptStringAES(string.Empty, "secret"));
        }

        [Fact]
        public void LibraryFileNameCarriesTheDate()
        {
            var item = new Item { filename = "Basin_Wall_Hung", filetype = "rfa", date = "2025-03-14 09:30:00", filesize = "1.2" };

            Assert.Equal("Basin_Wall_Hung-2025-03-14--09-30-00.rfa", item.fullfilename);
            Assert.Equal("1.2 MB", item.filesizestring);
            Assert.Equal(1.2, item.filesizedouble);
            item.filesize = "Not given";
            Assert.Equal("Not given", item.filesizestring);
            Assert.Equal(0, item.filesizedouble);

            // Only the extension comes off the name, and only where the name has it.
            item.filename = "Sofa";
            Assert.Equal("Sofa-2025-03-14--09-30-00.rfa", item.fullfilename);
            item.filename = "Sofa.rfa";
            Assert.Equal("Sofa", item.filenametrim);
            item.filetype = null;
            Assert.Equal("Sofa.rfa", item.filenametrim);
        }

        [Fact]
        public void QueryParametersAreAddedEncoded()
        {
            Uri uri = new Uri("http://localhost/api/search").AddQuery("Keyword", "wall basin").AddQuery("FileType", ",1,3,");

            Assert.Equal("http://localhost/api/search?Keyword=wall+basin&FileType=%2C1%2C3%2C", uri.AbsoluteUri);
        }
    }
}
