using RapidDict.Model;
using RapidDict.Variable;
using Xunit;

namespace RapidDict.Tests
{
    public class LicenseTests
    {
        private const string Answer = "{\"result\":\"success\",\"message\":\"License key details retrieved.\",\"status\":\"active\"," +
            "\"registered_domains\":[{\"id\":\"1\",\"registered_domain\":\"pc\\/one\"},{\"id\":\"2\",\"registered_domain\":\"pc-two\"}]}";

        [Fact]
        public void GetAckReadsEachItemOfTheServerAnswer()
        {
            var lo = new LicenseOperator();

            Assert.Equal(new[] { Slm.R_SUCCESS }, lo.GetAck(Answer, Slm.C_RESULT));
            Assert.Equal(new[] { Slm.R_ACTIVE }, lo.GetAck(Answer, Slm.C_STATUS));
            Assert.Equal(new[] { "pc/one", "pc-two" }, lo.GetAck(Answer, Slm.C_DOMAIN));
            Assert.Empty(lo.GetAck(Answer, "\"expires\""));
        }

        [Fact]
        public void LocalCheckWithoutStoredLicenceLeavesItInvalid()
        {
            var answer = new LicenseOperator().LocalLicenseChecker();

            Assert.NotEqual(Ans.ACK, answer);
            Assert.False(Si.la);
        }
    }
}
