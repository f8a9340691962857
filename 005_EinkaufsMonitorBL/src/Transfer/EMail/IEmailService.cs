/*
 * A single asynchronous entry point that handles email.
 */
using System.Threading.Tasks;

namespace EinkaufsMonitorBL.Transfer.EMail;

public interface IEmailService
{
    Task HandleEMail();
}
