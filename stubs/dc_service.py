#!/usr/bin/env python3
"""Stand-in of the DC service (the real one is a separate Windows service, not in this code).

Listens on 127.0.0.1 at the SERVERPORT of the DualConnector.xml given as the argument and answers
each SA request document (<request><field id=..>..) with a response document built from the
request's own fields: the same fields back, plus an approved status (39), response code (15),
text (19) and a receipt (90). A request it cannot serve gets an <errorcode> document.
"""
import sys
import xml.etree.ElementTree as ET
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

CODEPAGE = 'cp1251'
# sale, void, reports, test, SBP refund, print, settlement
OPERATIONS = {1, 4, 20, 21, 22, 26, 29, 41, 59}
REQUEST_ERROR = 1  # DCLink.ErrCode.REQUEST_ERROR


def error(code, text):
    root = ET.Element('response')
    ET.SubElement(root, 'errorcode').text = str(code)
    ET.SubElement(root, 'errordescription').text = text
    return root


def answer(body):
    try:
        request = ET.fromstring(body)
    except ET.ParseError as e:
        return error(REQUEST_ERROR, 'Bad request document: %s' % e)
    fields = {f.get('id'): f for f in request.findall('field')}
    operation = fields.get('25')
    if request.tag != 'request' or operation is None or not (operation.text or '').isdigit():
        return error(REQUEST_ERROR, 'No operation code (field 25)')
    if int(operation.text) not in OPERATIONS:
        return error(REQUEST_ERROR, 'Operation %s is not served' % operation.text)
    response = ET.Element('response')
    for field in request.findall('field'):
        if field.get('id') not in ('15', '19', '39', '90'):
            response.append(field)
    lines = ['Operation %s' % operation.text]
    for fid, name in (('0', 'Amount'), ('4', 'Currency'), ('27', 'Terminal')):
        if fid in fields:
            lines.append('%s: %s' % (name, fields[fid].text))
    for fid, value in (('15', '00'), ('19', 'Approved'), ('39', '1'), ('90', '\n'.join(lines))):
        ET.SubElement(response, 'field', id=fid).text = value
    return response


class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        body = self.rfile.read(int(self.headers.get('Content-Length', 0))).decode(CODEPAGE)
        data = ET.tostring(answer(body), encoding='unicode').encode(CODEPAGE)
        self.send_response(200)
        self.send_header('Content-Type', 'text/xml; charset=windows-1251')
        self.send_header('Content-Length', str(len(data)))
        self.end_headers()
        self.wfile.write(data)


def main():
    port = ET.parse(sys.argv[1]).getroot().findtext('SERVERPORT').split(':')[-1]
    server = ThreadingHTTPServer(('127.0.0.1', int(port)), Handler)
    print('DC service stand-in on 127.0.0.1:%s' % port, flush=True)
    server.serve_forever()


if __name__ == '__main__':
    main()
