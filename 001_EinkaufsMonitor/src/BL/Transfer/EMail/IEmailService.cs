/*
 * Single asynchronous entry point that runs the e-mail handling.
 */
namespace EinkaufsMonitor.BL.Transfer.EMail;

public interface IEmailService
{
    Task HandleEMail();
}
