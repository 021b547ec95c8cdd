// STAND-IN for PageLiftSendMail.exe, the program's companion that hands a page to the user's mail
// program, a host these machines lack. Started by Share > Email with three arguments (the subject,
// the body and the page's JPEG), it writes the message it was asked to send, with that subject,
// that body as text and the JPEG attached, as a standard MIME .eml file beside the picture, and
// prints the file's path.
using System;
using System.IO;
using MimeKit;

namespace PageLiftSendMail
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.Error.WriteLine("usage: PageLiftSendMail <subject> <body> <picture.jpg>");
                return 2;
            }

            MimeMessage message = new MimeMessage();
            message.Subject = args[0];

            BodyBuilder builder = new BodyBuilder();
            builder.TextBody = args[1];
            builder.Attachments.Add(args[2]);
            message.Body = builder.ToMessageBody();

            string messageFile = Path.ChangeExtension(args[2], ".eml");
            message.WriteTo(messageFile);

            Console.WriteLine(messageFile);
            return 0;
        }
    }
}
