using System;
using EzApi.Iface;
using EzModel.Data.Types;
using GalvaRix.CreditCard;
using Xunit;
using Gateway = EzCore.External.Services.Zcredit.CreditCard;

namespace GalvaRix.Tests
{
    // One class: the gateway stand-in's approve switch and tokens are static, and xunit runs the
    // tests of one class one after another.
    public class CreditCardTests
    {
        private const string sCard = "4111111111111111";

        /// <summary>
        /// The tests set NeedToken before a charge and read CreditTokeSupport back after validation
        /// to see what the service recorded.
        /// </summary>
        private class CUser : IEzCreditServiceUser
        {
            public bool CreditTokeSupport { get; set; }
            public bool NeedToken { get; set; }
        }

        public CreditCardTests()
        {
            // xunit creates the class for every test, so every test starts with a declining gateway.
            Gateway.Approve = false;
        }

        private static ZCreditCommitFullTransactionRequest Request(string sCvv)
        {
            return new ZCreditCommitFullTransactionRequest() { CardNumber = sCard, TerminalNumber = "1001", Password = "pass", ExpDate_MMYY = DateTime.Today.AddYears(2).ToString("MMyy"), HolderID = "000000018", CVV = sCvv };
        }

        private static ZCreditTokenDataResponse TokenData(EzCreditService Svc, string sToken)
        {
            return Svc.RequestTokenData(new ZCreditTokenDataRequest() { Token = sToken }, TimeSpan.FromSeconds(5));
        }

        [Fact]
        public void ValidateCreditCard_TokenProbeSucceeds_MarksUserTokenCapable()
        {
            Gateway.Approve = true;
            CUser User = new CUser();
            EzCreditService Svc = new EzCreditService() { User = User };

            ZCreditCommitFullTransactionResponse Res = Svc.ValidateCreditCard(Request("123"));

            Assert.False(Res.HasError);
            Assert.True(User.CreditTokeSupport);
            // The token must resolve to the card that was validated.
            Assert.Equal(sCard, TokenData(Svc, Res.Token).CardNumber);
        }

        [Fact]
        public void ValidateCreditCard_TokenProbeFails_FallsBackToBuiltInTerminal()
        {
            // Without a CVV the gateway validates the card but issues no token, so the probe sends
            // no card number and fails.
            Gateway.Approve = true;
            CUser User = new CUser();
            ZCreditCommitFullTransactionRequest Req = Request(null);
            EzCreditService Svc = new EzCreditService() { User = User };

            ZCreditCommitFullTransactionResponse Res = Svc.ValidateCreditCard(Req);

            Assert.False(Res.HasError);
            Assert.False(User.CreditTokeSupport);
            // After the failed probe, the test expects the request to hold the card number,
            // terminal and password it was built with.
            Assert.Equal((sCard, "1001", "pass"), (Req.CardNumber, Req.TerminalNumber, Req.Password));
            // The restored request still charges.
            Assert.False(Svc.CommitFullTransaction(Req, null).HasError);
        }

        [Fact]
        public void ValidateCreditCard_GatewayDeclinesByDefault()
        {
            CUser User = new CUser();

            ZCreditCommitFullTransactionResponse Res = new EzCreditService() { User = User }.ValidateCreditCard(Request("123"));

            Assert.True(Res.HasError);
            Assert.NotEqual(0, new EzCreditServiceResponse(Res).Error);
            Assert.False(User.CreditTokeSupport);
        }

        [Fact]
        public void CommitFullTransaction_BuiltInTerminal_Throws()
        {
            // The gateway approves, so only the terminal check can stop this charge.
            Gateway.Approve = true;
            ZCreditCommitFullTransactionRequest Req = Request("123");
            // Uses the service's own terminal number, which the service refuses to charge on.
            Req.TerminalNumber = EzCreditService.EzTerminalNumber;
            EzCreditService Svc = new EzCreditService() { User = new CUser() { NeedToken = true } };

            // Assert.Throws matches the exact type, so a subclass of Exception would fail here.
            Exception e = Assert.Throws<Exception>(() => Svc.CommitFullTransaction(Req, null));

            Assert.Equal("Forbidden terminal", e.Message);
        }

        [Fact]
        public void CommitFullTransaction_NeedTokenWithoutToken_GetsTokenOfTheCard()
        {
            Gateway.Approve = true;
            EzCreditService Svc = new EzCreditService() { User = new CUser() { NeedToken = true } };

            ZCreditCommitFullTransactionResponse Res = Svc.CommitFullTransaction(Request("123"), null);

            Assert.False(Res.HasError);
            Assert.Equal(sCard, TokenData(Svc, Res.Token).CardNumber);
        }

        [Fact]
        public void CommitFullTransaction_GivenToken_IsKept()
        {
            Gateway.Approve = true;
            string sToken = new EzCreditService() { User = new CUser() }.ValidateCreditCard(Request("123")).Token;
            EzCreditService Svc = new EzCreditService() { User = new CUser() { NeedToken = true } };

            // The request still carries the plain card number. The test expects the given token
            // back rather than a new one.
            ZCreditCommitFullTransactionResponse Res = Svc.CommitFullTransaction(Request("123"), sToken);

            Assert.False(Res.HasError);
            Assert.Equal(sToken, Res.Token);
        }

        [Fact]
        public void RequestTokenData_UnknownToken_IsError()
        {
            Gateway.Approve = true;

            ZCreditTokenDataResponse Res = TokenData(new EzCreditService() { User = new CUser() }, "no-such-token");

            Assert.True(Res.HasError);
            Assert.NotEqual(0, Convert.ToInt32(Res.ReturnCode));
        }
    }
}
