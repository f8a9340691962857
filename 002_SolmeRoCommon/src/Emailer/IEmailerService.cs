/*
 * Declares sending one email; fromAddress is optional and defaults to an empty string.
 */
namespace SolmeRo.Common.Emailer;

public interface IEmailerService
{
    void SendEmail(string toAddress, string subject, string body, string fromAddress = "");
}
