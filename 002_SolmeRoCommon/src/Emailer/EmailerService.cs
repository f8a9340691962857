/*
 * Sends plain-text e-mails over SMTP with MailKit, taking the server, port, SSL flag, credentials
 * and default sender from the settings service. The constructor registers this service's own
 * setting defaults, so they exist before SendEmail reads them and count as registered keys.
 * SendEmail does nothing while the active switch is off. Otherwise it checks its arguments, builds
 * the message, and connects, authenticates, sends and disconnects on a new client for each call.
 */
using SolmeRo.CommonBL.Services;
using Microsoft.UI.Xaml.Controls;
using MimeKit;
using System;
using System.Collections.Generic;
using SolmeRo.CommonBL.Data.Types;
using MailKit.Net.Smtp;

namespace SolmeRo.Common.Emailer;

public class EmailerService : IEmailerService
{
    private const string Active = "EMail_Aktiv";
    private const string FromAddress = "EMail_AbsenderAdresse";
    
    private const string HostAddress = "EMail_Server";
    private const string HostPort = "EMail_Port";
    private const string UserName = "EMail_UserName";
    private const string UserPassword = "EMail_Password";
    private const string HostUseSSL = "EMail_UseSLL";
    
    /// <summary>
    /// These keys are registered on every construction; the UserPassword value is read through
    /// PasswordHelper.Decode, so it may be stored Base64-encoded.
    /// </summary>
    public static readonly List<Settings> Defaults =
    [
        new Settings(
            Active,
            "false",
            30000,
            "EMail Aktiv",
            "E-Mail Versand aktiv",
            "bool", "E-Mail", 500),
        new Settings(
            FromAddress,
            "no-reply@sender.com",
            30005,
            "EMail Absender Adresse",
            "Standard Absender Adresse der EMails",
            "text", "E-Mail", 0),
        new Settings(
            HostAddress,
            "mail.server.com",
            30050,
            "E-Mail Server",
            "E-Mail Server Adresse",
            "text", "E-Mail", 0),
        new Settings(
            HostPort,
            "587",
            30060,
            "E-Mail Port",
            "E-Mail Server Port",
            "text", "E-Mail", 0),
        new Settings(
            UserName,
            "",
            30070,
            "E-Mail Benutzername",
            "E-Mail Benutzername",
            "text", "E-Mail", 0),
        new Settings(
            UserPassword,
            "",
            30080,
            "E-Mail Passwort",
            "E-Mail Passwort",
            "password", "E-Mail", 0),
        new Settings(
            HostUseSSL,
            "false",
            30090,
            "SSL Aktiv",
            "Gibt an, ob SSL benutzt wird.",
            "bool","E-Mail",0)
    ];


    public string ServiceName { get; } = "EMail-Versand";

    private readonly ISettingsService _settingsService;


    public EmailerService(ISettingsService settingsService)
    {
        _settingsService = settingsService;
        //Sicherstellen, dass Einstellungen vorhanden sind
        foreach (var setting in Defaults)
        {
            _settingsService.EnsureSettingIsAvailable(setting);
        }
    }
    
    public void SendEmail(string toAddress,
        string subject,
        string body,
        string fromAddress = "")
    {
        // Nothing is sent while the e-mail active setting is switched off.
        if (!bool.TryParse(_settingsService.GetValue(Active, "false"), out var active) || !active)
        {
            // Unparsable values count as off, and this return comes before any argument check, so
            // missing arguments do not throw while sending is disabled.
            return;
        }

        if (string.IsNullOrEmpty(fromAddress))
        {
            // An empty configured sender is not rejected here and goes into the message as it is.
            fromAddress = _settingsService.GetValue(FromAddress, "");
        }

        if (string.IsNullOrEmpty(toAddress))
        {
            throw new EmailerException("Empfänger-Adresse nicht angegeben!");
        }

        if (string.IsNullOrEmpty(subject))
        {
            throw new EmailerException("Betreff nicht angegeben!");
        }
        
        if (string.IsNullOrEmpty(body))
        {
            throw new EmailerException("Kein Nachrichtentext vorhanden!");
        }

        var message = new MimeMessage();
        // Both addresses get an empty display name.
        message.From.Add(new MailboxAddress(string.Empty, fromAddress));
        message.To.Add(new MailboxAddress(string.Empty, toAddress));
        message.Subject = subject;
        message.Body = new TextPart("plain")
        {
            Text = body
        };
     
        using (var emailClient = new SmtpClient())
        {
            // The port text must parse as a 16-bit integer and the SSL value as a boolean; an
            // empty or non-matching value throws before any connection is made.
            emailClient.Connect(_settingsService.GetValue(HostAddress, ""), Convert.ToInt16(_settingsService.GetValue(HostPort, "")), 
                Convert.ToBoolean(_settingsService.GetValue(HostUseSSL, "")));
            // Decode returns the stored text unchanged when it is not Base64, so both encoded and
            // plain passwords reach Authenticate.
            var password = PasswordHelper.Decode(_settingsService.GetValue(UserPassword, ""));
            // Authentication is always attempted, even with an empty user name; MailKit errors
            // here or in Send propagate to the caller.
            emailClient.Authenticate(_settingsService.GetValue(UserName, ""), password);
            emailClient.Send(message);
            // Disconnect(true) sends QUIT before closing, and the using block disposes the client
            // even when an earlier step throws.
            emailClient.Disconnect(true);
        }
    }
    
}
