#!/usr/bin/env python3
# Stands in for the Forte payment gateway, which can't be reached from here: its REST API v3 (what
# PaymentProcessing.Forte's ForteService and ForteClient call) and the Forte Checkout v2 script (checkout.js beside this file).
# A local HTTP server on 127.0.0.1:$FORTE_STANDIN_PORT (8601) that keeps the customers, pay methods,
# transactions, settlements, fundings, disputes and documents made by the requests it gets (saved in
# .run/state.json) and answers from them. Point a merchant's Options JSON at it:
#   {"BaseUrlLive": "http://127.0.0.1:8601/api/v3", "BaseUrlTest": "http://127.0.0.1:8601/api/v3",
#    "CheckoutUrlLive": "http://127.0.0.1:8601/checkout/v2/js", "CheckoutUrlTest": "http://127.0.0.1:8601/checkout/v2/js"}
# Each request needs Basic auth (api access id : secure key) and X-Forte-Auth-Organization-Id: org_<id>;
# an organization keeps the credentials it was first used with.
# What the card networks, banks and issuers do at the real gateway comes from three stand-in-only calls
# (POST, JSON body, JSON reply):
#   /_standin/settle       {"location_id"} settles every approved, unvoided, captured transaction not yet settled
#                          (of that location, else of all) and funds them (one funding per location and method).
#   /_standin/dispute      {"transaction_id", "reason_code", "reason", "info_required", "comment", "action_code",
#                          "amount"} opens a dispute (status documents_needed, due in 10 days) on a transaction.
#   /_standin/card-update  {"paymethod_token", and "expire_month"/"expire_year", "account_number" or "closed": true}
#                          is the account updater's news for a card (skipped when its updater is suppressed).
import base64, copy, hmac, json, os, random, re, sys, threading, uuid
from datetime import date, datetime, timedelta
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import unquote_plus, urlsplit

HERE = os.path.dirname(os.path.abspath(__file__))
PORT = int(os.environ.get('FORTE_STANDIN_PORT', '8601'))
STATE = os.path.join(HERE, '.run', 'state.json')
ENV = 'sandbox'
KINDS = ('transactions', 'paymethods', 'customers', 'settlements', 'fundings', 'disputes', 'documents')
ID_KEY = {'transactions': 'transaction_id', 'paymethods': 'paymethod_token', 'customers': 'customer_token',
          'settlements': 'settle_id', 'fundings': 'funding_id', 'disputes': 'dispute_id', 'documents': 'document_id'}
lock = threading.Lock()
db = {'accounts': {}, 'logins': {}}
db.update({k: {} for k in KINDS})
if os.path.exists(STATE):
    with open(STATE) as f:
        db.update(json.load(f))


def save():
    with open(STATE + '.tmp', 'w') as f:
        json.dump(db, f)
    os.replace(STATE + '.tmp', STATE)


class Fault(Exception):
    def __init__(self, status, desc, code='U80', rtype='E'):
        super().__init__(desc)
        self.status, self.body = status, {'response': {'environment': ENV, 'response_type': rtype,
                                                        'response_code': code, 'response_desc': desc}}


def now():
    return datetime.now().strftime('%Y-%m-%dT%H:%M:%S')


def new_id(prefix):
    return prefix + str(uuid.uuid4())


def ok(desc, **extra):
    return dict(extra, response={'environment': ENV, 'response_desc': desc})


def approval(code):
    return {'environment': ENV, 'response_type': 'A', 'response_code': 'A01', 'response_desc': 'APPROVED',
            'authorization_code': code}


def clean(o):
    if isinstance(o, dict):
        return {k: clean(v) for k, v in o.items() if v is not None and not k.startswith('_')}
    return [clean(v) for v in o] if isinstance(o, list) else o


def digits(s):
    return re.sub(r'\D', '', s or '')


def luhn(n):
    total = 0
    for i, d in enumerate(int(c) for c in reversed(n)):
        total += (d * 2 - 9 if d > 4 else d * 2) if i % 2 else d
    return total % 10 == 0


def card_type(n):
    for name, pattern in (('amex', '3[47]'), ('dine', '3(0[0-5]|[68])'), ('jcb', '35'), ('visa', '4'),
                          ('mast', '5[1-5]|2[2-7]'), ('disc', '6(011|5|4[4-9])')):
        if re.match(pattern, n):
            return name


def set_expiry(card, month, year):
    try:
        m, y = int(month), int(year)
    except (TypeError, ValueError):
        raise Fault(400, 'INVALID EXPIRATION DATE', 'U22')
    y += 2000 if y < 100 else 0
    if not 1 <= m <= 12 or (y, m) < (date.today().year, date.today().month):
        raise Fault(400, 'INVALID EXPIRATION DATE', 'U22')
    card.update(expire_month=str(m), expire_year=str(y))


def set_number(card, number):
    n = digits(number)
    if not 12 <= len(n) <= 19 or not luhn(n) or not card_type(n):
        raise Fault(400, 'INVALID CREDIT CARD NUMBER', 'U20')
    card.update(card_type=card_type(n), masked_account_number='****' + n[-4:], _last4=n[-4:])


def new_card(c):
    card = {'name_on_card': c.get('name_on_card'), 'customer_accounting_code': c.get('customer_accounting_code'),
            'procurement_card': c.get('procurement_card'), 'suppress_account_updater': bool(c.get('suppress_account_updater'))}
    set_number(card, c.get('account_number'))
    given = {'amer': 'amex', 'jbc': 'jcb'}.get((c.get('card_type') or '').lower(), (c.get('card_type') or '').lower())
    if given and given != card['card_type']:
        raise Fault(400, 'CARD TYPE DOES NOT MATCH ACCOUNT NUMBER', 'U21')
    set_expiry(card, c.get('expire_month'), c.get('expire_year'))
    return card


def new_echeck(e):
    r, n = e.get('routing_number') or '', digits(e.get('account_number'))
    if not re.fullmatch(r'\d{9}', r) or sum(int(d) * w for d, w in zip(r, (3, 7, 1) * 3)) % 10:
        raise Fault(400, 'INVALID ROUTING NUMBER', 'U19')
    if not 4 <= len(n) <= 17:
        raise Fault(400, 'INVALID ACCOUNT NUMBER', 'U18')
    kind = (e.get('account_type') or 'checking').lower()
    if kind not in ('checking', 'savings') or not e.get('account_holder'):
        raise Fault(400, 'INVALID ACCOUNT TYPE OR HOLDER', 'U17')
    return {'account_holder': e['account_holder'], 'account_number': '****' + n[-4:], 'last_4_account_number': n[-4:],
            'routing_number': r, 'account_type': kind, 'sec_code': e.get('sec_code') or 'PPD'}


def get(kind, key, org, loc=None):
    rec = db[kind].get(key)
    if not rec or rec.get('organization_id') != org or (loc and rec.get('location_id') != loc):
        raise Fault(404, 'Error[1]: The %s %s could not be found.' % (kind[:-1], key), 'U40')
    return rec


def customer_of(token, org, loc):
    if not token:
        return None
    return get('customers', token if token.startswith('cst_') else 'cst_' + token, org, loc)


def field(rec, name):
    return rec.get(name, (rec.get('card') or {}).get(name))


def matches(rec, flt):
    for clause in re.split(r'\s+and\s+', flt.strip(), flags=re.I) if flt else ():
        m = re.fullmatch(r"(\w+)\s+eq\s+'?([^']*)'?", clause.strip(), re.I)
        if not m:
            raise Fault(400, 'Error[1]: Invalid filter ' + clause, 'U81')
        name, value = m.group(1).lower(), m.group(2)
        if name.startswith('start_'):
            if str(field(rec, name[6:]) or '') < value:
                return False
        elif name.startswith('end_'):
            if not field(rec, name[4:]) or field(rec, name[4:])[:len(value)] > value:
                return False
        else:
            have = field(rec, 'dispute_amount' if name == 'amount' else name)
            if have is None or (float(have) != float(value) if isinstance(have, (int, float)) else str(have).lower() != value.lower()):
                return False
    return True


def listing(rows, params, org):
    rows = [r for r in rows if matches(r, params.get('filter'))]
    order = (params.get('orderby') or '').split()
    if order:
        rows.sort(key=lambda r: str(field(r, order[0]) or ''), reverse=order[-1].lower() == 'desc')
    size, index = min(int(params.get('page_size') or 50), 1000), int(params.get('page_index') or 0)
    return 200, ok('Get Successful.', number_results=len(rows), results=rows[index * size:(index + 1) * size],
                   search_criteria={'page_size': size, 'page_index': index, 'home_organization_id': org})


def create_paymethod(org, loc, b):
    cust = customer_of(b.get('customer_token'), org, loc)
    pm = {'paymethod_token': new_id('mth_'), 'organization_id': org, 'location_id': loc, 'label': b.get('label'),
          'notes': b.get('notes'), 'customer_token': cust and cust['customer_token'],
          'customer_id': cust and cust.get('customer_id'), 'created_date': now()}
    if b.get('card'):
        pm['card'] = new_card(b['card'])
    elif b.get('echeck'):
        pm['echeck'] = new_echeck(b['echeck'])
    else:
        raise Fault(400, 'Error[1]: card or echeck required', 'U82')
    if cust and not cust.get('default_paymethod_token'):
        cust.update(default_paymethod_token=pm['paymethod_token'], default_paymethod_type='cc' if pm.get('card') else 'echeck')
    db['paymethods'][pm['paymethod_token']] = pm
    return pm


def charge(org, loc, b):
    action, amount = (b.get('action') or '').lower(), round(float(b.get('authorization_amount') or 0), 2)
    if amount <= 0:
        raise Fault(400, 'INVALID AMOUNT', 'U83')
    t = {'transaction_id': new_id('trn_'), 'organization_id': org, 'location_id': loc, 'action': action,
         'authorization_amount': amount, 'authorization_code': '%06d' % random.randrange(10 ** 6), 'received_date': now(),
         'reference_id': b.get('reference_id'), 'order_number': b.get('order_number'), 'biller_name': b.get('biller_name'),
         'sales_tax_amount': b.get('sales_tax_amount'), 'billing_address': b.get('billing_address')}
    if action == 'reverse':
        orig = get('transactions', b.get('original_transaction_id') or '', org, loc)
        if orig['action'] not in ('sale', 'authorize') or orig['status'] in ('authorized', 'voided'):
            raise Fault(400, 'TRANSACTION CANNOT BE REVERSED', 'U84')
        if b.get('authorization_code') and b['authorization_code'] != orig['authorization_code']:
            raise Fault(400, 'INVALID AUTHORIZATION CODE', 'U85')
        done = sum(x['authorization_amount'] for x in db['transactions'].values() if x.get('original_transaction_id') == orig['transaction_id'] and x['status'] != 'voided')
        if amount > round(orig['authorization_amount'] - done, 2):
            raise Fault(400, 'REVERSE AMOUNT EXCEEDS ORIGINAL', 'U86')
        t['original_transaction_id'] = orig['transaction_id']
        t.update({k: copy.deepcopy(orig.get(k)) for k in ('paymethod_token', 'customer_token', 'customer_id', 'card', 'echeck')})
    elif action in ('sale', 'authorize', 'credit'):
        if b.get('paymethod_token'):
            pm = get('paymethods', b['paymethod_token'], org, loc)
            if (pm.get('card') or {}).get('_closed'):
                raise Fault(400, 'ACCOUNT CLOSED', 'U02', 'D')
            if pm.get('card'):
                set_expiry({}, pm['card']['expire_month'], pm['card']['expire_year'])
            t.update({k: copy.deepcopy(pm.get(k)) for k in ('paymethod_token', 'customer_token', 'customer_id', 'card', 'echeck')})
        elif (b.get('card') or {}).get('account_number'):
            t['card'] = new_card(b['card'])
        elif (b.get('echeck') or {}).get('account_number'):
            t['echeck'] = new_echeck(b['echeck'])
        else:
            raise Fault(400, 'Error[1]: paymethod_token, card or echeck required', 'U82')
        if action == 'authorize' and not t.get('card'):
            raise Fault(400, 'AUTHORIZE IS FOR CARDS ONLY', 'U87')
    else:
        raise Fault(400, 'Error[1]: Invalid action ' + action, 'U88')
    t['status'] = 'authorized' if action == 'authorize' else 'ready'
    t['response'] = approval(t['authorization_code'])
    db['transactions'][t['transaction_id']] = t
    return t


def change_transaction(org, loc, b, key):
    action = (b.get('action') or '').lower()
    if action != ('void' if key else 'capture'):
        raise Fault(400, 'Error[1]: Invalid action ' + action, 'U88')
    t = get('transactions', key or b.get('transaction_id') or '', org, loc)
    if b.get('authorization_code') and b['authorization_code'] != t['authorization_code']:
        raise Fault(400, 'INVALID AUTHORIZATION CODE', 'U85')
    if t['status'] not in (('ready', 'authorized') if key else ('authorized',)):
        raise Fault(400, 'TRANSACTION CANNOT BE %sED' % ('VOID' if key else 'CAPTUR'), 'U89')
    if action == 'capture' and b.get('authorization_amount'):
        if float(b['authorization_amount']) > t['authorization_amount']:
            raise Fault(400, 'CAPTURE AMOUNT EXCEEDS AUTHORIZATION', 'U86')
        t['authorization_amount'] = round(float(b['authorization_amount']), 2)
    t['status'] = 'voided' if key else 'ready'
    return {'transaction_id': t['transaction_id'], 'original_transaction_id': None if key else t['transaction_id'],
            'location_id': loc, 'action': action, 'authorization_amount': t['authorization_amount'],
            'authorization_code': t['authorization_code'], 'response': approval(t['authorization_code'])}


def set_address(cust, a, addr=None):
    addr = addr or {'address_token': new_id('add_'), 'customer_token': cust['customer_token'], 'physical_address': {}}
    for k in ('first_name', 'last_name', 'company_name', 'phone', 'email', 'address_type'):
        addr[k] = a.get(k) if a.get(k) is not None else addr.get(k)
    addr['physical_address'].update(clean(a.get('physical_address') or {}))
    if addr.get('address_type') in ('default_billing', 'both') or not cust.get('default_billing_address_token'):
        addr['address_type'] = addr.get('address_type') or 'default_billing'
        cust['default_billing_address_token'] = addr['address_token']
    if addr.get('address_type') in ('default_shipping', 'both'):
        cust['default_shipping_address_token'] = addr['address_token']
    if addr not in cust['addresses']:
        cust['addresses'].append(addr)
    return addr


def create_customer(org, loc, b):
    if not (b.get('first_name') and b.get('last_name')) and not b.get('company_name'):
        raise Fault(400, 'Error[1]: first_name and last_name or company_name required', 'U90')
    c = {'customer_token': new_id('cst_'), 'organization_id': org, 'location_id': loc, 'status': 'active',
         'customer_id': b.get('customer_id'), 'addresses': [], 'created_date': now(),
         'display_name': b.get('company_name') or '%s %s' % (b['first_name'], b['last_name'])}
    for k in ('first_name', 'last_name', 'company_name'):
        c[k] = b.get(k)
    db['customers'][c['customer_token']] = c
    for a in b.get('addresses') or []:
        set_address(c, a)
    return c


def update_paymethod(org, loc, b, key):
    pm = get('paymethods', key, org, loc)
    if b.get('customer_token'):
        cust = customer_of(b['customer_token'], org, loc)
        pm.update(customer_token=cust['customer_token'], customer_id=cust.get('customer_id'))
    for kind in ('card', 'echeck'):
        if b.get(kind):
            if not pm.get(kind):
                raise Fault(400, 'Error[1]: the pay method has no ' + kind, 'U91')
            new = clean(b[kind])
            if 'expire_month' in new or 'expire_year' in new:
                set_expiry(pm[kind], new.pop('expire_month', pm[kind].get('expire_month')), new.pop('expire_year', pm[kind].get('expire_year')))
            pm[kind].update({k: v for k, v in new.items() if k in ('name_on_card', 'suppress_account_updater', 'account_holder')})
    pm.update({k: b[k] for k in ('label', 'notes') if b.get(k)})
    return ok('Update Successful.', **{k: pm.get(k) for k in ('paymethod_token', 'location_id', 'customer_token')})


def upload(org, ctype, body):
    m = re.search(r'boundary="?([^";]+)"?', ctype or '')
    meta, data, name = None, None, None
    for part in body.split(b'--' + m.group(1).encode())[1:-1] if m else ():
        head, _, content = part[2:-2].partition(b'\r\n\r\n')
        filename = re.search(rb'filename="([^"]*)"', head)
        if filename:
            data, name = content, os.path.basename(filename.group(1).decode().replace('\\', '/'))
        else:
            meta = json.loads(content or b'{}')
    if meta is None or not data:
        raise Fault(400, 'Error[1]: a document part and a file part are required', 'U92')
    if meta.get('resource') != 'dispute' or meta.get('type') not in ('jpeg', 'png', 'tiff', 'txt', 'bmp', 'pdf'):
        raise Fault(400, 'Error[1]: Invalid resource or type', 'U93')
    dispute = get('disputes', meta.get('resource_id') or '', org)
    dispute['last_update_date'] = now()
    if dispute['status'] == 'documents_needed':
        dispute['status'] = 'reviewing'
    doc = {'document_id': new_id('doc_'), 'organization_id': org, 'resource': 'dispute', 'resource_id': dispute['dispute_id'],
           'type': meta['type'], 'description': meta.get('description'), 'file': name, 'size': len(data),
           'received_date': now(), '_data': base64.b64encode(data).decode()}
    db['documents'][doc['document_id']] = doc
    return doc


def settle(b):
    fundings, batches, count = {}, {}, 0
    for t in list(db['transactions'].values()):
        if t['status'] != 'ready' or b.get('location_id') not in (None, t['location_id']):
            continue
        method = 'cc' if t.get('card') else 'echeck'
        key = (t['organization_id'], t['location_id'], method)
        if key not in fundings:
            fundings[key] = {'funding_id': new_id('fnd_'), 'organization_id': key[0], 'location_id': key[1], 'method': method,
                             'status': 'completed', 'effective_date': date.today().isoformat() + 'T00:00:00', 'net_amount': 0.0,
                             'funding_response_code': 'F01'}
            batches[key] = new_id('stb_')
        amount = t['authorization_amount'] * (-1 if t['action'] in ('credit', 'reverse') else 1)
        s = {'settle_id': new_id('stl_'), 'organization_id': key[0], 'location_id': key[1], 'funding_id': fundings[key]['funding_id'],
             'settle_batch_id': batches[key], 'settle_date': now(), 'settle_type': 'withdrawal' if amount < 0 else 'deposit',
             'settle_response_code': 'S01', 'settle_amount': amount, 'method': method}
        s.update({k: t.get(k) for k in ('transaction_id', 'reference_id', 'order_number', 'customer_token', 'customer_id')})
        db['settlements'][s['settle_id']] = s
        fundings[key]['net_amount'] = round(fundings[key]['net_amount'] + amount, 2)
        t['status'] = 'complete' if method == 'cc' else 'funded'
        count += 1
    for f in fundings.values():
        db['fundings'][f['funding_id']] = f
    return {'settled': count, 'fundings': [f['funding_id'] for f in fundings.values()]}


def open_dispute(b):
    t = db['transactions'].get(b.get('transaction_id') or '')
    if not t or t['status'] in ('authorized', 'voided'):
        raise Fault(404, 'Error[1]: no settled or ready transaction ' + str(b.get('transaction_id')), 'U40')
    d = {'dispute_id': new_id('dsp_'), 'dispute_number': str(100000 + len(db['disputes'])), 'status': 'documents_needed',
         'organization_id': t['organization_id'], 'location_id': t['location_id'], 'transaction_id': t['transaction_id'],
         'dispute_amount': float(b.get('amount') or t['authorization_amount']), 'action_code': b.get('action_code'),
         'adjustment_type': b.get('adjustment_type'), 'comment_from_issuer': b.get('comment'), 'received_date': now(),
         'last_update_date': now(), 'due_date': (datetime.now() + timedelta(days=10)).strftime('%Y-%m-%dT%H:%M:%S'),
         'reason': {'code': b.get('reason_code'), 'description': b.get('reason'), 'info_required': b.get('info_required')}}
    db['disputes'][d['dispute_id']] = d
    return d


def card_update(b):
    pm = db['paymethods'].get(b.get('paymethod_token') or '')
    if not pm or not pm.get('card'):
        raise Fault(404, 'Error[1]: no card pay method ' + str(b.get('paymethod_token')), 'U40')
    card = pm['card']
    if card.get('suppress_account_updater'):
        return {'updated': False, 'reason': 'account updater suppressed'}
    if b.get('closed'):
        code, desc, card['_closed'] = 'C', 'Closed account', True
    elif b.get('account_number'):
        code, desc = 'A', 'New account number'
        set_number(card, b['account_number'])
    elif b.get('expire_month') or b.get('expire_year'):
        code, desc = 'E', 'New expiration date'
    else:
        raise Fault(400, 'Error[1]: nothing to update', 'U94')
    if b.get('expire_month') or b.get('expire_year'):
        set_expiry(card, b.get('expire_month') or card['expire_month'], b.get('expire_year') or card['expire_year'])
    card.update(au_code=code, au_description=desc, au_updated_date=now())
    return {'updated': True, 'paymethod_token': pm['paymethod_token'], 'au_code': code}


def checkout_token(b):
    a = b.get('attributes') or {}
    login = a.get('api_access_id') or ''
    key, org = db['logins'].get(login, (None, None))
    fields = ('api_access_id', 'method', 'version_number', 'total_amount', 'utc_time', 'order_number', 'customer_token', 'paymethod_token')
    expected = key and hmac.new(key.encode(), '|'.join(a.get(f) or '' for f in fields).encode(), 'md5').hexdigest()
    if not expected or not hmac.compare_digest(expected, a.get('signature') or ''):
        raise Fault(401, 'Invalid authentication (api_access_id or signature)', 'U95')
    if a.get('method') != 'token':
        raise Fault(400, 'The stand-in takes method token only', 'U96')
    scratch = {}
    if b.get('card'):
        set_number(scratch, b['card'].get('account_number'))
    used = scratch.get('card_type', 'echeck')
    if used not in (a.get('allowed_methods') or used).split(','):
        raise Fault(400, 'Method %s is not allowed' % used, 'U97')
    pm = create_paymethod(org, 'loc_' + (a.get('location_id') or ''),
                          {'customer_token': a.get('customer_token'), 'card': b.get('card'), 'echeck': b.get('echeck')})
    last4 = (pm.get('card') or {}).get('_last4') or (pm.get('echeck') or {}).get('last_4_account_number')
    return {'event': 'success', 'response_event': 'success', 'method_used': used, 'paymethod_token': pm['paymethod_token'],
            'last_4': last4, 'expire_month': (pm.get('card') or {}).get('expire_month'),
            'expire_year': (pm.get('card') or {}).get('expire_year'), 'customer_token': pm.get('customer_token'),
            'response_code': 'A01', 'response_description': 'Create Successful.'}


REST = re.compile(r'.*?/organizations/(org_[^/]+)/(?:locations/(loc_[^/]+)/)?([a-z]+)(?:/([^/]+))?(?:/([a-z]+)(?:/([^/]+))?)?/?$')


def rest(h, verb, path, params, body):
    m = REST.match(path)
    if not m:
        raise Fault(404, 'Error[1]: Not found ' + path, 'U40')
    org, loc, kind, key, sub, subkey = m.groups()
    login, _, secret = base64.b64decode(h.headers.get('Authorization', 'Basic ')[6:] or b'').decode(errors='replace').partition(':')
    if not login or h.headers.get('X-Forte-Auth-Organization-Id') != org or db['accounts'].setdefault(org, [login, secret]) != [login, secret]:
        raise Fault(401, 'Error[1]: Permissions Denied. Check the api access id, secure key and organization.', 'U95')
    db['logins'][login] = [secret, org]
    b = json.loads(body or b'{}') if verb in ('POST', 'PUT') and kind != 'documents' else {}
    if verb == 'GET' and kind in KINDS and not sub:
        if key:
            return 200, dict({'response': {'environment': ENV, 'response_desc': 'Get Successful.'}}, **get(kind, key, org, loc))
        return listing([r for r in db[kind].values() if r['organization_id'] == org and (not loc or r.get('location_id') == loc)], params, org)
    if verb == 'GET' and kind == 'fundings' and sub == 'settlements':
        fnd = get('fundings', key, org, loc)
        return listing([s for s in db['settlements'].values() if s['funding_id'] == fnd['funding_id']], params, org)
    if verb == 'DELETE' and kind in ('paymethods', 'customers', 'documents') and key and not sub:
        del db[kind][get(kind, key, org, loc)[ID_KEY[kind]]]
        return 200, ok('Delete Successful.', **{ID_KEY[kind]: key})
    need_loc = {('POST', 'transactions'), ('PUT', 'transactions'), ('POST', 'paymethods'), ('PUT', 'paymethods'), ('POST', 'customers'), ('PUT', 'customers')}
    if (verb, kind) in need_loc and not loc:
        raise Fault(400, 'Error[1]: a location is required', 'U98')
    if verb == 'POST' and kind == 'transactions' and not key:
        return 201, charge(org, loc, b)
    if verb == 'PUT' and kind == 'transactions' and not sub:
        return 200, change_transaction(org, loc, b, key)
    if verb == 'POST' and kind == 'paymethods' and not key:
        return 201, dict(create_paymethod(org, loc, b), response={'environment': ENV, 'response_desc': 'Create Successful.'})
    if verb == 'PUT' and kind == 'paymethods' and key and not sub:
        return 200, update_paymethod(org, loc, b, key)
    if verb == 'POST' and kind == 'customers' and not key:
        return 201, dict(create_customer(org, loc, b), response={'environment': ENV, 'response_desc': 'Create Successful.'})
    if kind == 'customers' and sub == 'addresses' and ((verb == 'POST' and not subkey) or (verb == 'PUT' and subkey)):
        cust = get('customers', key, org, loc)
        addr = next((x for x in cust['addresses'] if x['address_token'] == subkey), None)
        if subkey and not addr:
            raise Fault(404, 'Error[1]: The address %s could not be found.' % subkey, 'U40')
        return (200 if subkey else 201), ok('Update Successful.' if subkey else 'Create Successful.', **set_address(cust, b, addr))
    if verb == 'POST' and kind == 'documents' and not key:
        return 201, ok('Create Successful.', **upload(org, h.headers.get('Content-Type'), body))
    raise Fault(404, 'Error[1]: %s %s is not supported' % (verb, path), 'U40')


class Handler(BaseHTTPRequestHandler):
    protocol_version = 'HTTP/1.1'

    def reply(self, status, out, ctype='application/json'):
        data = out if isinstance(out, bytes) else json.dumps(clean(out)).encode()
        self.send_response(status)
        self.send_header('Content-Type', ctype)
        self.send_header('Content-Length', str(len(data)))
        self.send_header('Access-Control-Allow-Origin', '*')
        self.send_header('Access-Control-Allow-Headers', '*')
        self.end_headers()
        self.wfile.write(data)

    def body(self):
        if 'chunked' not in (self.headers.get('Transfer-Encoding') or '').lower():
            return self.rfile.read(int(self.headers.get('Content-Length') or 0))
        data = b''
        while True:
            size = int(self.rfile.readline().split(b';')[0], 16)
            data += self.rfile.read(size) if size else b''
            self.rfile.readline()
            if not size:
                return data

    def handle_any(self):
        url, body = urlsplit(self.path), self.body()
        params = dict((p.split('=', 1) + [''])[:2] for p in url.query.split('&') if p)
        params = {k: unquote_plus(v) for k, v in params.items()}
        if self.command == 'GET' and url.path.endswith('/v2/js'):
            with open(os.path.join(HERE, 'checkout.js'), 'rb') as f:
                return self.reply(200, f.read(), 'application/javascript')
        try:
            with lock:
                if self.command == 'POST' and url.path.endswith('/v2/token'):
                    status, out = 201, checkout_token(json.loads(body or b'{}'))
                elif self.command == 'POST' and url.path.startswith('/_standin/'):
                    controls = {'settle': settle, 'dispute': open_dispute, 'card-update': card_update}
                    if url.path[10:] not in controls:
                        raise Fault(404, 'Error[1]: no such control', 'U40')
                    status, out = 200, controls[url.path[10:]](json.loads(body or b'{}'))
                else:
                    status, out = rest(self, self.command, url.path, params, body)
                if self.command != 'GET':
                    save()
        except Fault as f:
            status, out = f.status, f.body
            if url.path.endswith('/v2/token'):
                status, out = 200, {'event': 'failure', 'response_event': 'failure', 'response_code': out['response']['response_code'],
                       'response_description': out['response']['response_desc']}
        except Exception as e:
            status, out = 400, Fault(400, 'Error[1]: bad request: %r' % e, 'U99').body
        self.reply(status, out)

    do_GET = do_POST = do_PUT = do_DELETE = handle_any

    def do_OPTIONS(self):
        self.reply(204, b'', 'text/plain')


if __name__ == '__main__':
    os.makedirs(os.path.dirname(STATE), exist_ok=True)
    server = ThreadingHTTPServer(('127.0.0.1', PORT), Handler)
    sys.stderr.write('Forte stand-in on 127.0.0.1:%d\n' % PORT)
    server.serve_forever()
