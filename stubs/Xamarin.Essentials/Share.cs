// Stand-in for Xamarin.Essentials' Share, Email and Sms: prints what the share sheet or composer would be given and records it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Essentials.Testing;

namespace Xamarin.Essentials
{
    public class ShareTextRequest
    {
        public string Title { get; set; }
        public string Text { get; set; }
        public string Uri { get; set; }
    }

    public class ShareFile
    {
        public ShareFile(string fullPath)
        {
            FullPath = fullPath ?? throw new ArgumentNullException(nameof(fullPath));
        }

        public string FullPath { get; }
    }

    public class ShareFileRequest
    {
        public string Title { get; set; }
        public ShareFile File { get; set; }
    }

    public static class Share
    {
        public static Task RequestAsync(ShareTextRequest request)
        {
            if (request == null)
                throw new ArgumentNullException(nameof(request));
            if (string.IsNullOrWhiteSpace(request.Text) && string.IsNullOrWhiteSpace(request.Uri))
                throw new ArgumentException("Both the Text and Uri are invalid. Make sure to include at least one of them in the request.");
            // Where Xamarin.Essentials opens the platform share sheet, this stub only records the
            // request text through DeviceActions.Record and completes at once.
            DeviceActions.Record($"[share] text \"{request.Title}\": {request.Text} {request.Uri}".TrimEnd());
            return Task.CompletedTask;
        }

        public static Task RequestAsync(ShareFileRequest request)
        {
            if (request?.File == null)
                throw new ArgumentNullException(nameof(request), "A file to share must be set.");
            if (!System.IO.File.Exists(request.File.FullPath))
                throw new FileNotFoundException("The file to share does not exist.", request.File.FullPath);
            DeviceActions.Record($"[share] file \"{request.Title}\": {request.File.FullPath}");
            return Task.CompletedTask;
        }
    }

    public class EmailMessage
    {
        public string Subject { get; set; }
        public string Body { get; set; }
        public List<string> To { get; set; } = new List<string>();
    }

    public static class Email
    {
        public static Task ComposeAsync(EmailMessage message)
        {
            var to = message?.To == null ? string.Empty : string.Join(",", message.To);
            // Instead of opening a mail composer as Xamarin.Essentials does, the stub records the
            // message and returns a completed task; Sms below does the same.
            DeviceActions.Record($"[email] compose to={to} subject=\"{message?.Subject}\" body=\"{message?.Body}\"");
            return Task.CompletedTask;
        }
    }

    public class SmsMessage
    {
        public SmsMessage(string body, string recipient)
        {
            Body = body;
            if (!string.IsNullOrWhiteSpace(recipient))
                Recipients.Add(recipient);
        }

        public string Body { get; set; }
        public List<string> Recipients { get; set; } = new List<string>();
    }

    public static class Sms
    {
        public static Task ComposeAsync(SmsMessage message)
        {
            var to = message?.Recipients == null ? string.Empty : string.Join(",", message.Recipients);
            DeviceActions.Record($"[sms] compose to={to} body=\"{message?.Body}\"");
            return Task.CompletedTask;
        }
    }
}
