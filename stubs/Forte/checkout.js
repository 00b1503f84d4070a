// Stands in for the Forte Checkout v2 script (checkout.forte.net/v2/js), served by the Forte stand-in
// (stubs/Forte/forte.py). A click on a button that carries api_access_id opens a small form for a card or a bank
// account (as allowed_methods allows); Save tokenises the entry through the stand-in (POST to "token" beside this
// script, with the button's signed attributes) and hands the reply, as JSON text in e.data, to the window function
// that the button's callback attribute names. A refusal is shown in the form and handed on too; Cancel hands on
// {"event":"abort"}.
(function () {
  var tokenUrl = document.currentScript.src.replace(/js(\?.*)?$/, 'token');

  function send(button, reply) {
    var f = window[button.getAttribute('callback')];
    if (typeof f === 'function') f({ data: JSON.stringify(reply) });
  }

  function input(form, label, name, value, options) {
    var row = document.createElement('label'), el = document.createElement(options ? 'select' : 'input');
    row.style.display = 'block';
    row.appendChild(document.createTextNode(label + ' '));
    (options || []).forEach(function (o) { el.add(new Option(o, o)); });
    el.name = name;
    el.value = value || (options ? options[0] : '');
    row.appendChild(el);
    form.appendChild(row);
    return row;
  }

  function open(button) {
    var methods = (button.getAttribute('allowed_methods') || 'visa,mast,amex,disc,echeck').split(',');
    var bank = methods.indexOf('echeck') >= 0, card = methods.some(function (m) { return m !== 'echeck'; });
    var shade = document.createElement('div'), form = document.createElement('form'), error = document.createElement('p');
    shade.style.cssText = 'position:fixed;inset:0;background:rgba(0,0,0,.4);z-index:10000';
    form.style.cssText = 'background:#fff;margin:10% auto;padding:1em;width:22em;font:14px sans-serif';
    form.id = 'forte-checkout';
    var kind = input(form, 'Pay with', 'kind', card ? 'card' : 'bank', (card ? ['card'] : []).concat(bank ? ['bank'] : []));
    var name = button.getAttribute('billing_name');
    var cardRows = card ? [input(form, 'Name on card', 'name_on_card', name), input(form, 'Card number', 'card_number'),
      input(form, 'Expiry month', 'expire_month'), input(form, 'Expiry year', 'expire_year'),
      input(form, 'Security code', 'card_verification_value')] : [];
    var bankRows = bank ? [input(form, 'Account holder', 'account_holder', name), input(form, 'Routing number', 'routing_number'),
      input(form, 'Account number', 'bank_account_number'), input(form, 'Account type', 'account_type', '', ['checking', 'savings'])] : [];
    function show() {
      cardRows.forEach(function (r) { r.style.display = form.kind.value === 'card' ? 'block' : 'none'; });
      bankRows.forEach(function (r) { r.style.display = form.kind.value === 'bank' ? 'block' : 'none'; });
    }
    form.kind.onchange = show;
    show();
    error.style.color = '#b00';
    form.appendChild(error);
    form.insertAdjacentHTML('beforeend', '<button type="submit">Save</button> <button type="button" name="cancel">Cancel</button>');
    form.cancel.onclick = function () { document.body.removeChild(shade); send(button, { event: 'abort', response_event: 'abort' }); };
    form.onsubmit = function (e) {
      e.preventDefault();
      var request = { attributes: {} };
      Array.prototype.forEach.call(button.attributes, function (a) { request.attributes[a.name] = a.value; });
      if (form.kind.value === 'card') {
        request.card = { name_on_card: form.name_on_card.value, account_number: form.card_number.value,
          expire_month: form.expire_month.value, expire_year: form.expire_year.value, card_verification_value: form.card_verification_value.value };
      } else {
        request.echeck = { account_holder: form.account_holder.value, routing_number: form.routing_number.value,
          account_number: form.bank_account_number.value, account_type: form.account_type.value };
      }
      fetch(tokenUrl, { method: 'POST', body: JSON.stringify(request) })
        .then(function (r) { return r.json(); })
        .then(function (reply) {
          if (reply.response_event === 'success') document.body.removeChild(shade);
          else error.textContent = reply.response_description;
          send(button, reply);
        })
        .catch(function (x) { error.textContent = String(x); });
    };
    shade.appendChild(form);
    document.body.appendChild(shade);
  }

  document.addEventListener('click', function (e) {
    var button = e.target.closest && e.target.closest('[api_access_id]');
    if (!button || button.closest('#forte-checkout')) return;
    e.preventDefault();
    open(button);
  });
})();
