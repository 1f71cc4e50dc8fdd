"""Stand-in SMTP server for MailServices.SendMail on machines that have no mail server.

aiosmtpd does the SMTP work. It listens on 127.0.0.1 on the given port, offers STARTTLS with the
given certificate and key, accepts AUTH after STARTTLS for the one given account only, and stores
each accepted message as a .eml file in the given mail folder.

    python3 stubs/smtp_server.py PORT CERT KEY USER PASSWORD MAILDIR
"""
import os
import ssl
import sys
import threading
import uuid

from aiosmtpd.controller import Controller
from aiosmtpd.smtp import AuthResult


class Store:
    def __init__(self, folder):
        self.folder = folder

    async def handle_DATA(self, server, session, envelope):
        path = os.path.join(self.folder, uuid.uuid4().hex + ".eml")
        with open(path, "wb") as f:
            f.write(envelope.original_content or envelope.content)
        return "250 OK"


def main():
    port, cert, key, user, password, folder = sys.argv[1:7]
    os.makedirs(folder, exist_ok=True)
    context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    # Mono's TLS client fails the handshake at OpenSSL 3's default security level.
    context.set_ciphers("DEFAULT:@SECLEVEL=0")
    context.load_cert_chain(cert, key)

    def authenticator(server, session, envelope, mechanism, auth_data):
        ok = auth_data.login.decode() == user and auth_data.password.decode() == password
        return AuthResult(success=ok, handled=False)

    controller = Controller(Store(folder), hostname="127.0.0.1", port=int(port),
                            tls_context=context, require_starttls=True,
                            authenticator=authenticator, auth_required=True)
    controller.start()
    print("listening", flush=True)
    try:
        threading.Event().wait()
    except KeyboardInterrupt:
        pass
    controller.stop()


if __name__ == "__main__":
    main()
