#!/usr/bin/python3
"""The mail server stand-in (in place of the SMTP server that CallaTo's sendMail reaches).

An SMTP server on 127.0.0.1 (Debian's python3-aiosmtpd) that answers as sendMail uses a server
(System.Net.Mail.SmtpClient, EnableSsl): EHLO, STARTTLS with FOLDER/server.crt (see cert.sh), then
AUTH LOGIN or PLAIN with the one user and password it is given (the SMTPUSERNAME and SMTPPASSWORD
settings), then MAIL, RCPT, DATA. Without STARTTLS and AUTH it refuses the mail, as a real server does.
It keeps each mail it accepts as a file FOLDER/<yyyyMMdd-HHmmss-ffffff>.eml: the envelope as X-Mail-From
and X-Rcpt-To lines, then the message as the client sent it.
  /usr/bin/python3 stubs/smtp/smtp.py PORT FOLDER USER PASSWORD   (Debian's python, which has aiosmtpd)
"""
import asyncio
import datetime
import os
import ssl
import sys

from aiosmtpd.smtp import SMTP, AuthResult, LoginPassword

port, folder, user, password = int(sys.argv[1]), sys.argv[2], sys.argv[3], sys.argv[4]


class KeepMail:
    async def handle_DATA(self, server, session, envelope):
        name = os.path.join(folder, datetime.datetime.now().strftime("%Y%m%d-%H%M%S-%f") + ".eml")
        head = "X-Mail-From: %s\r\nX-Rcpt-To: %s\r\n" % (envelope.mail_from, ", ".join(envelope.rcpt_tos))
        with open(name, "wb") as f:
            f.write(head.encode() + envelope.original_content)
        print("kept", name, "from", envelope.mail_from, "to", ", ".join(envelope.rcpt_tos), flush=True)
        return "250 OK"


def authenticate(server, session, envelope, mechanism, auth_data):
    ok = isinstance(auth_data, LoginPassword) and auth_data.login == user.encode() and auth_data.password == password.encode()
    return AuthResult(success=ok, handled=False)


tls = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
# Mono's SmtpClient asks for SslProtocols.Default, i.e. TLS 1.0, which OpenSSL 3 refuses unless allowed
tls.minimum_version = ssl.TLSVersion.TLSv1
tls.set_ciphers("DEFAULT:@SECLEVEL=0")
tls.load_cert_chain(os.path.join(folder, "server.crt"), os.path.join(folder, "server.key"))


class LongLines(SMTP):
    # Mono's SmtpClient sends an html body (the report itself, SendMailAs 1) as it is, in lines longer
    # than SMTP's 1000 characters, which servers commonly take
    line_length_limit = 1 << 20


def session():
    return LongLines(KeepMail(), hostname="127.0.0.1", tls_context=tls, require_starttls=True,
                     authenticator=authenticate, auth_required=True, auth_require_tls=True)


loop = asyncio.new_event_loop()
loop.run_until_complete(loop.create_server(session, "127.0.0.1", port))
print("listening on 127.0.0.1:%d, keeping mails in %s" % (port, folder), flush=True)
loop.run_forever()
