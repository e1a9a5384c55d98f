#!/usr/bin/python3
"""Stand-in of an SMTP server with STARTTLS and AUTH (the EmailPlugIn mails the logs to one).

Usage: smtp_server.py PORT FOLDER USER PASSWORD
Listens on 127.0.0.1:PORT as "localhost" with the certificate stubs/localhost.crt (made and trusted by
stubs/smtp_cert.sh), requires STARTTLS and AUTH with USER/PASSWORD, and stores each message in FOLDER as
N.eml. Mono's SmtpClient speaks TLS 1.0 only, so the context allows it.
"""
import os
import ssl
import sys
import time
import warnings
from aiosmtpd.controller import Controller
from aiosmtpd.smtp import AuthResult

HERE = os.path.dirname(os.path.abspath(__file__))


class Store:
    def __init__(self, folder):
        self.folder = folder
        os.makedirs(folder, exist_ok=True)

    async def handle_DATA(self, server, session, envelope):
        name = os.path.join(self.folder, '%d.eml' % len(os.listdir(self.folder)))
        with open(name, 'wb') as f:
            f.write(envelope.original_content or envelope.content)
        return '250 OK'


def main():
    warnings.simplefilter('ignore', DeprecationWarning)
    port, folder, user, password = int(sys.argv[1]), sys.argv[2], sys.argv[3], sys.argv[4]
    context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    context.minimum_version = ssl.TLSVersion.TLSv1
    context.set_ciphers('DEFAULT@SECLEVEL=0')
    context.load_cert_chain(os.path.join(HERE, 'localhost.crt'), os.path.join(HERE, 'localhost.key'))

    def authenticator(server, session, envelope, mechanism, auth_data):
        ok = auth_data.login.decode() == user and auth_data.password.decode() == password
        return AuthResult(success=ok)

    controller = Controller(Store(folder), hostname='127.0.0.1', port=port, server_hostname='localhost',
                            tls_context=context, require_starttls=True, authenticator=authenticator,
                            auth_require_tls=True)
    controller.start()
    print('SMTP stand-in on 127.0.0.1:%d' % port, flush=True)
    while True:
        time.sleep(3600)


if __name__ == '__main__':
    main()
