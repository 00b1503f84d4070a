# Stands in for the IntegraPay gateway, which can't be reached from here: one local HTTP server with the REST API
# (auth login, card transactions, scheduled payments, new status updates and their acknowledgement), the PayLink
# SOAP service (the operations the PaymentProcessing.IntegraPay processor calls) and the card vault (service commands and the browser
# page). Payers, pay methods, transactions and status updates are kept in memory from the requests it gets.
# Usage: python3 integrapay.py [port]   (default 8602, on 127.0.0.1)
import html
import json
import re
import secrets
import sys
import threading
import time
import uuid
import xml.etree.ElementTree as ET
from datetime import date, datetime
from decimal import Decimal
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit, quote

SOAP = "http://schemas.xmlsoap.org/soap/envelope/"
TEMPURI = "http://tempuri.org/"
FAULT_NS = "http://schemas.datacontract.org/2004/07/TPS.WCFService"
XSI = "http://www.w3.org/2001/XMLSchema-instance"
for prefix, uri in (("s", SOAP), ("i", XSI), ("xs", "http://www.w3.org/2001/XMLSchema"),
                    ("msdata", "urn:schemas-microsoft-com:xml-msdata"), ("diffgr", "urn:schemas-microsoft-com:xml-diffgram-v1")):
    ET.register_namespace(prefix, uri)

lock = threading.RLock()
accounts = {}      # business login -> secure key (the first one used opens the account)
tokens = {}        # access token -> (business, expiry)
payers = {}        # (business, payer unique id) -> payer dict, with 'method' once details are saved
transactions = []  # dicts, in the order they were made
schedules = []     # scheduled payments not yet processed
pages = {}         # vault web page token -> page dict


class Fault(Exception):
    def __init__(self, name, message):
        super().__init__(message)
        self.name = name


def authorise(user, password):
    if not user or not password:
        raise Fault("ArgumentMissingFault", "username and password are required")
    if accounts.setdefault(user, password) != password:
        raise Fault("UnauthorizedAccessFault", "Invalid username or password")


def luhn(number):
    digits = [int(c) for c in number][::-1]
    return sum(d if i % 2 == 0 else (d * 2 - 9 if d > 4 else d * 2) for i, d in enumerate(digits)) % 10 == 0


def card_type(number):
    for prefix, kind in ((r"4", "VISA"), (r"5[1-5]|2[2-7]", "MASTERCARD"), (r"3[47]", "AMEX"), (r"3[068]", "DINERS"),
                         (r"6011|65", "DISCOVER"), (r"35", "JCB")):
        if re.match(prefix, number):
            return kind
    return "UNKNOWN"


def card_problem(number, expiry):
    """Why a card can't be used (None when it can). Expiry is yyyyMM."""
    number = re.sub(r"[ -]", "", number or "")
    if not re.fullmatch(r"\d{12,19}", number) or not luhn(number):
        return "Invalid credit card number"
    if not re.fullmatch(r"\d{4}(0[1-9]|1[0-2])", expiry or ""):
        return "Invalid credit card expiry date"
    if expiry < date.today().strftime("%Y%m"):
        return "Credit card expired"
    return None


def new_card(number, expiry, name):
    number = re.sub(r"[ -]", "", number)
    return {"type": "CC", "number": number, "expiry": expiry, "name": name or "", "cardType": card_type(number),
            "masked": number[:6] + "X" * (len(number) - 10) + number[-4:]}


def add_transaction(biz, payer, reference, amount, method, description, status, rejection=0, status_text=None):
    """Records a processed transaction and a status update for its status."""
    if taken(biz, reference):
        raise Fault("DuplicateTransactionFault", "Transaction %s already exists" % reference)
    t = {"id": len(transactions) + 1, "biz": biz, "payer": payer, "reference": reference, "amount": amount,
         "method": method, "description": description or "", "time": datetime.now().replace(microsecond=0),
         "receipt": "%06d" % secrets.randbelow(10 ** 6)}
    transactions.append(t)
    set_status(t, status, rejection, status_text)
    return t


def taken(biz, reference):
    return any(x["biz"] == biz and x["reference"] == reference for x in transactions + schedules)


def set_status(t, status, rejection=0, text=None):
    t.update(status=status, rejection=rejection, text=text or {"S": "Approved", "F": "Declined"}.get(status, status),
             pending=t.get("pending", []) + [status])


def charge_card(biz, payer, reference, amount, card, description):
    problem = card_problem(card["number"], card["expiry"])
    return add_transaction(biz, payer, reference, amount, "CC", description, "F" if problem else "S", 5 if problem else 0, problem)


def process_due(biz):
    """Scheduled payments fall due on their date: the payer's saved details are debited then."""
    today = date.today().isoformat()
    for s in [s for s in schedules if s["biz"] == biz and s["date"] <= today]:
        schedules.remove(s)
        method = payers[(biz, s["payer"])]["method"]
        if method["type"] == "CC":
            charge_card(biz, s["payer"], s["reference"], s["amount"], method, s["description"])
        else:
            add_transaction(biz, s["payer"], s["reference"], s["amount"], "DD", s["description"], "S")


def find_transaction(biz, reference, receipt=None):
    """A transaction by the caller's id, else by its bank receipt."""
    process_due(biz)
    for t in transactions:
        if t["biz"] == biz and (t["reference"] == reference if reference else receipt and t["receipt"] == receipt):
            return t
    raise Fault("TransactionNotFoundFault", "Transaction %s not found" % (reference or receipt))


# ---------------------------------------------------------------- PayLink SOAP service

def op_PayerSave(a):
    key = (a["username"], a.get("payerUniqueID"))
    if not key[1]:
        raise Fault("ArgumentMissingFault", "payerUniqueID is required")
    payer = payers.setdefault(key, {"method": None})
    payer.update({k: v for k, v in a.items() if k.startswith("payer") and v is not None})
    return [("PayerSaveResult", key[1])]


def op_PayerSavePaymentMethod(a):
    payer = payers.get((a["username"], a.get("payerUniqueID")))
    if payer is None:
        raise Fault("PayerNotFoundFault", "Payer %s not found" % a.get("payerUniqueID"))
    if a.get("paymentMethod") == "CC":
        problem = card_problem(a.get("creditCardNumber"), a.get("creditCardExpiryDate"))
        if problem:
            raise Fault("ArgumentInvalidFault", problem)
        payer["method"] = new_card(a["creditCardNumber"], a["creditCardExpiryDate"], a.get("creditCardName"))
    elif a.get("paymentMethod") == "DD":
        bsb, number = re.sub(r"[ -]", "", a.get("bankAccountBsb") or ""), a.get("bankAccountNumber") or ""
        if not re.fullmatch(r"\d{6}", bsb) or not re.fullmatch(r"\d{4,10}", number):
            raise Fault("ArgumentInvalidFault", "Invalid BSB or bank account number")
        payer["method"] = {"type": "DD", "bsb": bsb, "number": number, "name": a.get("bankAccountName") or "",
                           "accountType": a.get("bankAccountType") or ""}
    else:
        raise Fault("ArgumentInvalidFault", "paymentMethod must be CC or DD")
    return []


def op_ImmediateCreditCardTransaction(a):
    if not a.get("transactionID") or not a.get("creditCardNumber"):
        raise Fault("ArgumentMissingFault", "transactionID and creditCardNumber are required")
    card = {"number": re.sub(r"[ -]", "", a["creditCardNumber"]), "expiry": a.get("creditCardExpiryDate")}
    t = charge_card(a["username"], a.get("payerUniqueID"), a["transactionID"],
                    Decimal(a["transactionAmountInCents"]) / 100, card, a.get("transactionDescription"))
    return [("resultID", t["status"]), ("resultRejectionTypeID", t["rejection"]), ("resultDescription", t["text"]),
            ("resultBankReceiptID", t["receipt"]), ("resultBankSettlementDate", t["time"].date().isoformat())]


def op_TransactionStatus(a):
    t = find_transaction(a["username"], a.get("transactionID"), a.get("bankReceiptID"))
    r = ET.Element("response")
    for name, value in (("resultID", t["status"]), ("resultRejectionTypeID", t["rejection"]), ("resultDescription", t["text"]),
                        ("resultBankReceiptID", t["receipt"]), ("resultBankSettlementDate", t["time"].date().isoformat()),
                        ("resultProcessedAmount", t["amount"])):
        ET.SubElement(r, name).text = str(value)
    return [("TransactionStatusResult", ET.tostring(r, encoding="unicode"))]


def op_TransactionSearch(a):
    biz = a["username"]
    process_due(biz)
    found = [t for t in transactions if t["biz"] == biz
             and a.get("transactionID") in (None, t["reference"]) and a.get("transactionReceiptID") in (None, str(t["id"]))
             and a.get("payerUniqueID") in (None, t["payer"]) and a.get("transactionStatus") in (None, t["status"])
             and (a.get("transactionDateFrom") or "") <= t["time"].date().isoformat() <= (a.get("transactionDateTo") or "9")]
    return [("TransactionSearchResult", dataset([(t, t["status"]) for t in found]))]


def op_GetNewStatusUpdates(a):
    biz = a["username"]
    process_due(biz)
    return [("GetNewStatusUpdatesResult", dataset([(t, s) for t in transactions if t["biz"] == biz for s in t["pending"]]))]


def op_SetNewStatusUpdateAsReceived(a):
    t = find_transaction(a["username"], a.get("transactionID"))
    if a.get("transactionStatus") in t["pending"]:
        t["pending"].remove(a["transactionStatus"])
    return []


COLUMNS = (("transactionID", "string"), ("transactionReceiptID", "string"), ("payerUniqueID", "string"),
           ("transactionType", "string"), ("transactionStatus", "string"), ("rejectionTypeID", "int"),
           ("transactionDescription", "string"), ("transactionDate", "dateTime"), ("transactionAmount", "decimal"))


def dataset(rows):
    """A DataSet as WCF carries it: its schema, then a diffgram of the rows (one table, Transactions)."""
    schema = ('<xs:schema id="NewDataSet" xmlns="" xmlns:xs="http://www.w3.org/2001/XMLSchema" '
              'xmlns:msdata="urn:schemas-microsoft-com:xml-msdata"><xs:element name="NewDataSet" msdata:IsDataSet="true">'
              '<xs:complexType><xs:choice minOccurs="0" maxOccurs="unbounded"><xs:element name="Transactions">'
              '<xs:complexType><xs:sequence>%s</xs:sequence></xs:complexType></xs:element></xs:choice></xs:complexType>'
              '</xs:element></xs:schema>') % "".join(
        '<xs:element name="%s" type="xs:%s" minOccurs="0"/>' % c for c in COLUMNS)
    body = ""
    for i, (t, status) in enumerate(rows):
        values = (t["reference"], t["id"], t["payer"], t["method"], status, t["rejection"], t["description"],
                  t["time"].isoformat(), t["amount"])
        body += '<Transactions diffgr:id="Transactions%d" msdata:rowOrder="%d">%s</Transactions>' % (i + 1, i, "".join(
            "<%s>%s</%s>" % (c[0], html.escape(str(v)), c[0]) for c, v in zip(COLUMNS, values) if v is not None))
    return ET.fromstring('<r xmlns:msdata="urn:schemas-microsoft-com:xml-msdata" xmlns:diffgr="urn:schemas-microsoft-com:'
                         'xml-diffgram-v1">%s<diffgr:diffgram><NewDataSet>%s</NewDataSet></diffgr:diffgram></r>'
                         % (schema, body))


def soap(body):
    envelope = ET.fromstring(body)
    call = envelope.find("{%s}Body" % SOAP)[0]
    op = call.tag.split("}")[1]
    args = {c.tag.split("}")[1]: (None if c.get("{%s}nil" % XSI) == "true" else c.text or "") for c in call}
    handler = globals().get("op_" + op)
    out = ET.Element("{%s}Envelope" % SOAP)
    result = ET.SubElement(ET.SubElement(out, "{%s}Body" % SOAP), "{%s}%sResponse" % (TEMPURI, op))
    try:
        if handler is None:
            raise Fault("ServiceUnavailableFault", "Operation %s is not offered here" % op)
        with lock:
            authorise(args.get("username"), args.get("password"))
            parts = handler(args)
        for name, value in parts:
            if isinstance(value, ET.Element):
                value.tag = "{%s}%s" % (TEMPURI, name)
                result.append(value)
            else:
                ET.SubElement(result, "{%s}%s" % (TEMPURI, name)).text = str(value)
        return 200, out
    except Fault as f:
        body = ET.Element("{%s}Body" % SOAP)
        fault = ET.SubElement(body, "{%s}Fault" % SOAP)
        ET.SubElement(fault, "faultcode").text = "s:Client"
        ET.SubElement(fault, "faultstring").text = str(f)
        ET.SubElement(ET.SubElement(fault, "detail"), "{%s}%s" % (FAULT_NS, f.name))
        out[0] = body
        return 500, out


# ---------------------------------------------------------------- REST API

def get(obj, name):
    """A JSON member by name, in any case (PaymentProcessing.IntegraPay sends camelCase, PaymentProcessing PascalCase)."""
    return next((v for k, v in (obj or {}).items() if k.lower() == name.lower()), None)


def rest(method, path, headers, body):
    if path.endswith("/login") and method == "POST":
        user, password = get(body, "Username"), get(body, "Password")
        try:
            authorise(user, password)
        except Fault as f:
            return 401, {"message": str(f)}
        token = secrets.token_hex(16)
        tokens[token] = (user, time.time() + 3600)
        return 200, {"access_token": token, "expires_in": 3600, "token_type": "Bearer"}
    m = re.fullmatch(r".*/businesses/([^/]+)/(.+)", path)
    scheme, _, token = (headers.get("Authorization") or "").partition(" ")
    biz, expires = tokens.get(token, (None, 0))
    if not m or scheme.lower() != "bearer" or expires < time.time() or biz != m.group(1):
        return 401, {"message": "Authorization has been denied for this request."}
    rest_path = m.group(2)
    if not re.fullmatch(r"transactions/new|payers/[^/]+/(transactions/card|schedules/payments)", rest_path):
        return 404, {"message": "Not found"}
    process_due(biz)
    if rest_path == "transactions/new" and method == "GET":
        return 200, [transaction_json(t, s) for t in transactions if t["biz"] == biz for s in t["pending"]]
    if rest_path == "transactions/new" and method == "POST":
        t = next((t for t in transactions if t["biz"] == biz and str(t["id"]) == str(get(body, "transactionId"))), None)
        if t is None:
            return 404, {"message": "Transaction not found"}
        if get(body, "statusCode") in t["pending"]:
            t["pending"].remove(get(body, "statusCode"))
        return 200, {}
    m = re.fullmatch(r"payers/([^/]+)/(transactions/card|schedules/payments)", rest_path)
    payer = payers.get((biz, m.group(1))) if m and method == "POST" else None
    if payer is None or not payer["method"]:
        return 404, {"message": "Payer not found or has no payment details"}
    reference, amount = get(body, "reference"), Decimal(str(get(body, "amount") or 0))
    if not reference or amount <= 0:
        return 400, {"message": "reference and a positive amount are required"}
    try:
        if m.group(2) == "transactions/card":
            if payer["method"]["type"] != "CC":
                return 400, {"message": "The payer has no credit card"}
            t = charge_card(biz, m.group(1), reference, amount, payer["method"], get(body, "description"))
            return 200, {"bankreference": t["receipt"], "reference": reference, "statusCode": t["status"],
                         "subStatusCode": str(t["rejection"]) if t["rejection"] else "", "statusDescription": t["text"],
                         "processedAmount": float(amount) if t["status"] == "S" else 0}
    except Fault as f:
        return 409, {"message": str(f)}
    if taken(biz, reference):
        return 409, {"message": "Transaction %s already exists" % reference}
    schedule = {"id": str(uuid.uuid4()), "biz": biz, "payer": m.group(1), "reference": reference, "amount": amount,
                "date": get(body, "date") or date.today().isoformat(), "description": get(body, "description")}
    schedules.append(schedule)
    return 200, {"scheduledPaymentId": schedule["id"]}


def transaction_json(t, status):
    return {"transactionId": t["id"], "reference": t["reference"], "description": t["description"],
            "amount": float(t["amount"]) if status == "S" else 0, "amountRequested": float(t["amount"]), "currency": "AUD",
            "type": "PAYMENT", "paymentMethod": t["method"], "statusCode": status,
            "subStatusCode": str(t["rejection"]) if t["rejection"] else "", "statusDescription": t["text"],
            "time": t["time"].isoformat()}


# ---------------------------------------------------------------- card vault

def vault_service(body):
    r = {c.tag: c.text or "" for c in ET.fromstring(body)}
    out = ET.Element("response")

    def put(**values):
        for name, value in values.items():
            ET.SubElement(out, name).text = value
    try:
        authorise(r.get("username"), r.get("password"))
        if r.get("command") == "PreAddToVault":
            if (r["username"], r.get("payerUniqueID")) not in payers:
                raise Fault("PayerNotFound", "Payer %s not found" % r.get("payerUniqueID"))
            token = secrets.token_hex(16)
            pages[token] = {"biz": r["username"], "payer": r["payerUniqueID"], "returnUrl": r.get("returnUrl") or "",
                            "state": "PENDING", "error": None}
            put(result="OK", webPageToken=token)
        elif r.get("command") == "PostAddToVault":
            page = pages.get(r.get("webPageToken"))
            if page is None or page["biz"] != r["username"]:
                raise Fault("InvalidToken", "Unknown web page token")
            if page["state"] == "PENDING":
                raise Fault("NotSaved", "The card has not been entered yet")
            put(result="OK", saveResultCode=page["state"][0], saveResultDescription=page["state"])
            if page["state"] == "SAVED":
                card = payers[(page["biz"], page["payer"])]["method"]
                put(creditCardNumberMasked=card["masked"], creditCardName=card["name"], creditCardExpiry=card["expiry"],
                    creditCardType=card["cardType"])
            if page["error"]:
                put(formErrorType="Validation", formErrorMessage=page["error"])
    except Fault as f:
        out.clear()
        put(result="ERROR", errortype=f.name, errormessage=str(f))
    return out


def vault_page(token, form):
    """The page a payer types the card on. Returns (status, html or redirect url)."""
    page = pages.get(token)
    if page is None or page["state"] != "PENDING":
        return 404, "<p>This page has expired.</p>"
    if form:
        if "cancel" in form:
            page["state"] = "CANCELLED"
        else:
            number = re.sub(r"[ -]", "", form.get("creditCardNumber", ""))
            expiry = form.get("expiryYear", "") + form.get("expiryMonth", "").zfill(2)
            page["error"] = card_problem(number, expiry) or (None if form.get("creditCardName") else "Name on card is required")
            if not page["error"]:
                payers[(page["biz"], page["payer"])]["method"] = new_card(number, expiry, form["creditCardName"])
                page["state"] = "SAVED"
        if page["state"] != "PENDING":
            url = page["returnUrl"]
            return 302, url + ("&" if "?" in url else "?") + "webPageToken=" + quote(token)
    error = '<p class="error">%s</p>' % html.escape(page["error"]) if page["error"] else ""
    return 200, ("<!DOCTYPE html><html><head><title>Add card</title></head><body><h1>Card details</h1>%s"
                 '<form method="post"><input type="hidden" name="webPageToken" value="%s">'
                 '<p><label>Card number <input name="creditCardNumber" autocomplete="cc-number"></label></p>'
                 '<p><label>Name on card <input name="creditCardName"></label></p>'
                 '<p><label>Expiry <input name="expiryMonth" size="2" placeholder="MM"> / '
                 '<input name="expiryYear" size="4" placeholder="YYYY"></label></p>'
                 '<p><button name="save">Save</button> <button name="cancel">Cancel</button></p></form></body></html>'
                 % (error, html.escape(token)))


# ---------------------------------------------------------------- HTTP

class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def read_body(self):
        if self.headers.get("Transfer-Encoding", "").lower() == "chunked":
            data = b""
            while True:
                size = int(self.rfile.readline().split(b";")[0], 16)
                data += self.rfile.read(size + 2)[:size]
                if size == 0:
                    return data
        return self.rfile.read(int(self.headers.get("Content-Length") or 0))

    def reply(self, status, body, content_type, location=None):
        data = body.encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(data)))
        if location:
            self.send_header("Location", location)
        self.end_headers()
        self.wfile.write(data)

    def handle_any(self):
        try:
            self.dispatch()
        except Exception as e:
            self.reply(400, "Bad request: %s" % e, "text/plain; charset=utf-8")

    def dispatch(self):
        url = urlsplit(self.path)
        path, query = url.path.rstrip("/"), parse_qs(url.query)
        body = self.read_body() if self.command == "POST" else b""
        lower = path.lower()
        if lower.endswith("/paylink"):
            status, envelope = soap(body)
            self.reply(status, ET.tostring(envelope, encoding="unicode"), "text/xml; charset=utf-8")
        elif lower.endswith("/vaultservice.aspx"):
            with lock:
                out = vault_service(body)
            self.reply(200, ET.tostring(out, encoding="unicode"), "text/xml; charset=utf-8")
        elif lower.endswith("/addtovault.aspx"):
            form = {k: v[0] for k, v in parse_qs(body.decode("utf-8"), keep_blank_values=True).items()} if body else {}
            with lock:
                status, text = vault_page(form.get("webPageToken") or query.get("webPageToken", [""])[0], form)
            self.reply(status, "" if status == 302 else text, "text/html; charset=utf-8", text if status == 302 else None)
        else:
            try:
                data = json.loads(body) if body.strip() else None
            except ValueError:
                data = None
            with lock:
                status, result = rest(self.command, path, self.headers, data)
            self.reply(status, json.dumps(result), "application/json; charset=utf-8")

    do_GET = do_POST = handle_any

    def log_message(self, fmt, *args):
        sys.stderr.write("%s %s\n" % (datetime.now().isoformat(timespec="seconds"), fmt % args))


if __name__ == "__main__":
    port = int(sys.argv[1]) if len(sys.argv) > 1 else 8602
    ThreadingHTTPServer(("127.0.0.1", port), Handler).serve_forever()
