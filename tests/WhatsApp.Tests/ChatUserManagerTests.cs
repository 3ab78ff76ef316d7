using WhatsApp.Manager;
using Xunit;

namespace WhatsApp.Tests
{
    public class ChatUserManagerTests
    {
        [Fact]
        public void KnownIdsGiveTheirNameJidsAreResolvedOnceAndOtherKeysComeBackUnchanged()
        {
            var users = ChatUserManager.GetInstance();
            users.AddUser("777@s.whatsapp.net", "Ann");
            Assert.Equal("Ann", users.GetUser("777@s.whatsapp.net"));

            Assert.Equal("888", users.GetUser("888@s.whatsapp.net"));
            users.AddUser("888@s.whatsapp.net", "Cid");
            Assert.Equal("Cid", users.GetUser("888@s.whatsapp.net"));

            Assert.Equal("g9@g.us", users.GetUser("g9@g.us"));
            Assert.Equal("", users.GetUser(""));
        }
    }
}
