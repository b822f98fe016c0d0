// Stand-in for the Stripe API (https://api.stripe.com/v1) as Stripe.net calls it: customers,
// products, prices, coupons, tokens, payment methods, subscriptions, invoices, payment intents and
// Checkout sessions, kept in memory and answered in Stripe's JSON shapes and errors.
// It never takes a payment: a Checkout session stays open and unpaid, a subscription without a
// trial stays "incomplete" with an open invoice whose payment intent waits for a payment method.
// A payment is only ever reported by a signed event that a test posts to the API's webhook; for
// that, POST /_stand-in/sign {"payload": "<event JSON>", "secret": "whsec_..."} answers with the
// Stripe-Signature header value (t=<unix time>,v1=HMAC-SHA256(secret, t + "." + payload)).
// Usage: node stubs/stripe/server.js [--port 12111] [--seed DIR]
//   --seed DIR: the products and prices of DIR/SystemPackage.json and DIR/SystemPackagePrice.json
//   (MongoDB Extended JSON, StripeProductID / PriceID) exist from the start.
'use strict';
const http = require('http');
const crypto = require('crypto');
const fs = require('fs');
const path = require('path');
const { EJSON } = require('bson');

const arg = (name, fallback) => {
  const i = process.argv.indexOf(`--${name}`);
  return i > 0 && i + 1 < process.argv.length ? process.argv[i + 1] : fallback;
};
const PORT = Number(arg('port', process.env.STRIPE_PORT || 12111));
const HOST = '127.0.0.1';
const BASE = `http://${HOST}:${PORT}`;

// ---- store -------------------------------------------------------------------------------------
const store = {}; // kind -> Map(id -> object)
const table = (kind) => (store[kind] = store[kind] || new Map());
const now = () => Math.floor(Date.now() / 1000);
const randomId = (n = 24) => {
  const abc = 'ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789';
  return Array.from(crypto.randomBytes(n), (b) => abc[b % abc.length]).join('');
};
const PREFIX = { customer: 'cus', product: 'prod', price: 'price', coupon: '', token: 'tok', card: 'card',
  payment_method: 'pm', subscription: 'sub', subscription_item: 'si', invoice: 'in', line_item: 'il',
  invoice_payment: 'inpay', payment_intent: 'pi', 'checkout.session': 'cs_test' };
function create(kind, fields, id) {
  const obj = { id: id || (PREFIX[kind] ? `${PREFIX[kind]}_${randomId()}` : randomId(8).toUpperCase()), object: kind, created: now(), livemode: false, ...fields };
  table(kind).set(obj.id, obj);
  return obj;
}

class StripeError extends Error {
  constructor(status, type, message, code, param) { super(message); Object.assign(this, { status, type, code, param }); }
}
const invalid = (message, param, code) => new StripeError(400, 'invalid_request_error', message, code, param);
const cardError = (message, code, param) => new StripeError(402, 'card_error', message, code, param);
function get(kind, id, param, label) {
  const obj = id && table(kind).get(id);
  if (!obj || obj.deleted) throw new StripeError(id ? 404 : 400, 'invalid_request_error', id ? `No such ${label}: '${id}'` : `Missing required param: ${param}.`, id ? 'resource_missing' : 'parameter_missing', param);
  return obj;
}
const required = (value, param) => { if (value === undefined || value === '') throw invalid(`Missing required param: ${param}.`, param, 'parameter_missing'); return value; };
const bool = (v) => v === true || v === 'true';
const int = (v, param) => {
  if (!/^-?\d+$/.test(String(v))) throw invalid(`Invalid integer: ${v}`, param);
  return Number(v);
};
const merge = (target, meta) => { // Stripe metadata: given keys are set, an empty value unsets a key
  for (const [k, v] of Object.entries(meta || {})) { if (v === '') delete target[k]; else target[k] = String(v); }
  return target;
};
const list = (url, data) => ({ object: 'list', data, has_more: false, url });
function paginate(url, items, q) {
  const limit = Math.min(Math.max(Number(q.limit || 10), 1), 100);
  let start = 0;
  if (q.starting_after) start = items.findIndex((o) => o.id === q.starting_after) + 1;
  const page = items.slice(start, start + limit);
  return { object: 'list', data: page, has_more: start + limit < items.length, url };
}

// ---- form bodies and query strings in Stripe's bracket notation (a[b][0][c]=v) ------------------
function parseForm(text) {
  const root = {};
  for (const pair of (text || '').split('&')) {
    if (!pair) continue;
    const eq = pair.indexOf('=');
    const key = decodeURIComponent((eq < 0 ? pair : pair.slice(0, eq)).replace(/\+/g, ' '));
    const value = eq < 0 ? '' : decodeURIComponent(pair.slice(eq + 1).replace(/\+/g, ' '));
    const parts = key.split('[').map((p, i) => (i === 0 ? p : p.replace(/\]$/, '')));
    let node = root;
    parts.forEach((part, i) => {
      const last = i === parts.length - 1;
      const k = part === '' ? (Array.isArray(node) ? node.length : Object.keys(node).length) : part;
      if (last) { node[k] = value; return; }
      if (node[k] === undefined) node[k] = /^\d*$/.test(parts[i + 1]) ? [] : {};
      node = node[k];
    });
  }
  const arrays = (v) => { // sparse numeric keys -> dense arrays
    if (Array.isArray(v)) return v.filter((x) => x !== undefined).map(arrays);
    if (v && typeof v === 'object') { for (const k of Object.keys(v)) v[k] = arrays(v[k]); }
    return v;
  };
  return arrays(root);
}
const expands = (p) => new Set([].concat(p.expand || []));

// ---- cards -------------------------------------------------------------------------------------
function checkCard(card) {
  required(card, 'card');
  const number = String(required(card.number, 'card[number]')).replace(/\s/g, '');
  let sum = 0;
  for (let i = 0; i < number.length; i++) {
    let d = Number(number[number.length - 1 - i]);
    if (i % 2) { d *= 2; if (d > 9) d -= 9; }
    sum += d;
  }
  if (!/^\d{12,19}$/.test(number) || sum % 10) throw cardError('Your card number is incorrect.', 'incorrect_number', 'number');
  const month = Number(card.exp_month), year = Number(card.exp_year);
  if (!(month >= 1 && month <= 12)) throw cardError("Your card's expiration month is invalid.", 'invalid_expiry_month', 'exp_month');
  const today = new Date();
  if (!(year >= 1) || year < today.getFullYear() || (year === today.getFullYear() && month < today.getMonth() + 1)) throw cardError("Your card's expiration year is invalid.", 'invalid_expiry_year', 'exp_year');
  if (card.cvc !== undefined && !/^\d{3,4}$/.test(String(card.cvc))) throw cardError("Your card's security code is invalid.", 'invalid_cvc', 'cvc');
  const brand = /^4/.test(number) ? 'visa' : /^(5[1-5]|2[2-7])/.test(number) ? 'mastercard' : /^3[47]/.test(number) ? 'amex' : 'unknown';
  return { brand, last4: number.slice(-4), exp_month: month, exp_year: year, funding: 'credit', country: 'US' };
}

// ---- subscriptions -----------------------------------------------------------------------------
const addPeriod = (t, interval, count = 1) => {
  const d = new Date(t * 1000);
  if (interval === 'day') d.setUTCDate(d.getUTCDate() + count);
  else if (interval === 'week') d.setUTCDate(d.getUTCDate() + 7 * count);
  else if (interval === 'month') d.setUTCMonth(d.getUTCMonth() + count);
  else d.setUTCFullYear(d.getUTCFullYear() + count);
  return Math.floor(d.getTime() / 1000);
};
const unitAmount = (price) => (price.unit_amount != null ? price.unit_amount : Math.round(Number(price.unit_amount_decimal || 0)));

// The first invoice of a subscription; never paid here unless nothing is due (a trial, a zero price).
function firstInvoice(sub, prices, coupon) {
  const subtotal = prices.reduce((s, { price, quantity }) => s + unitAmount(price) * quantity, 0);
  const due = sub.status === 'trialing' ? 0 : Math.max(0, subtotal - (coupon && coupon.amount_off ? coupon.amount_off : 0) - (coupon && coupon.percent_off ? Math.round(subtotal * coupon.percent_off / 100) : 0));
  const currency = prices[0].price.currency;
  const invoice = create('invoice', {
    customer: sub.customer, status: due > 0 ? 'open' : 'paid', currency, billing_reason: 'subscription_create',
    collection_method: 'charge_automatically', amount_due: due, amount_paid: 0, amount_remaining: due,
    subtotal: sub.status === 'trialing' ? 0 : subtotal, total: due, period_start: sub.start_date, period_end: sub.start_date,
    parent: { type: 'subscription_details', subscription_details: { subscription: sub.id, metadata: { ...sub.metadata } } },
    discounts: coupon ? [coupon.id] : [], metadata: {},
  });
  invoice.lines = list(`/v1/invoices/${invoice.id}/lines`, prices.map(({ price, quantity, item }) => ({
    id: `il_${randomId()}`, object: 'line_item', amount: sub.status === 'trialing' ? 0 : unitAmount(price) * quantity, currency,
    description: `${quantity} × ${price.product} (at ${unitAmount(price) / 100} / ${price.recurring.interval})`, invoice: invoice.id,
    metadata: { ...sub.metadata }, quantity, period: { start: item.current_period_start, end: item.current_period_end },
    pricing: { type: 'price_details', price_details: { price: price.id, product: price.product } },
    parent: { type: 'subscription_item_details', subscription_item_details: { subscription: sub.id, subscription_item: item.id, proration: false } },
  })));
  invoice.payments = list(`/v1/invoice_payments?invoice=${invoice.id}`, []);
  if (due > 0) {
    const intent = create('payment_intent', {
      amount: due, amount_received: 0, currency, customer: sub.customer, status: 'requires_payment_method',
      payment_method_types: ['card'], metadata: {}, setup_future_usage: 'off_session', description: 'Subscription creation',
    });
    intent.client_secret = `${intent.id}_secret_${randomId()}`;
    invoice.payments.data.push({ id: `inpay_${randomId()}`, object: 'invoice_payment', invoice: invoice.id, is_default: true, status: 'open', amount_requested: due, amount_paid: null, currency, created: now(), livemode: false, payment: { type: 'payment_intent', payment_intent: intent.id } });
  }
  return invoice;
}

function createSubscription(p, extra = {}) {
  const customer = get('customer', required(p.customer, 'customer'), 'customer', 'customer');
  const items = [].concat(p.items || []);
  if (!items.length) throw invalid('Missing required param: items.', 'items', 'parameter_missing');
  const prices = items.map((it, i) => {
    const price = get('price', it.price, `items[${i}][price]`, 'price');
    if (!price.active) throw invalid(`The price specified is inactive. This field only accepts active prices.`, `items[${i}][price]`);
    if (!price.recurring) throw invalid(`The price specified is set to \`type=one_time\` but this field only accepts prices with \`type=recurring\`.`, `items[${i}][price]`);
    return { price, quantity: it.quantity !== undefined ? int(it.quantity, `items[${i}][quantity]`) : 1 };
  });
  if (new Set(prices.map((x) => x.price.currency)).size > 1) throw invalid('All prices on a subscription must have the same currency.', 'items');
  let trialEnd = null;
  if (p.trial_end !== undefined && p.trial_end !== 'now') {
    trialEnd = int(p.trial_end, 'trial_end');
    if (trialEnd <= now()) throw invalid('Invalid timestamp: must be an integer Unix timestamp in the future.', 'trial_end');
  }
  const coupon = p.discounts && p.discounts[0] && p.discounts[0].coupon ? get('coupon', p.discounts[0].coupon, 'discounts[0][coupon]', 'coupon') : null;
  const start = now();
  const interval = prices[0].price.recurring.interval, count = Number(prices[0].price.recurring.interval_count || 1);
  const periodEnd = trialEnd || addPeriod(start, interval, count);
  const sub = create('subscription', {
    customer: customer.id, status: trialEnd ? 'trialing' : 'incomplete', cancel_at_period_end: bool(p.cancel_at_period_end),
    cancel_at: null, canceled_at: null, ended_at: null, start_date: start, billing_cycle_anchor: periodEnd,
    collection_method: 'charge_automatically', currency: prices[0].price.currency,
    default_payment_method: p.default_payment_method || null, metadata: merge({}, p.metadata),
    trial_start: trialEnd ? start : null, trial_end: trialEnd, payment_behavior: p.payment_behavior || 'allow_incomplete',
    discounts: coupon ? [coupon.id] : [], ...extra,
  });
  sub.items = list(`/v1/subscription_items?subscription=${sub.id}`, prices.map((x) => {
    x.item = { id: `si_${randomId()}`, object: 'subscription_item', price: x.price, quantity: x.quantity, subscription: sub.id,
      current_period_start: start, current_period_end: periodEnd, metadata: {}, created: start };
    return x.item;
  }));
  delete sub.payment_behavior;
  const invoice = firstInvoice(sub, prices, coupon);
  if (invoice.status === 'paid' && !trialEnd) sub.status = 'active';
  if (sub.cancel_at_period_end) sub.cancel_at = periodEnd;
  sub.latest_invoice = invoice.id;
  return sub;
}

// ---- renderings with expand ---------------------------------------------------------------------
function render(obj, ex) {
  if (obj.object === 'invoice') {
    const { payments, ...rest } = obj;
    return ex.has('payments') ? obj : rest;
  }
  if (obj.object === 'subscription' && ex.has('latest_invoice')) return { ...obj, latest_invoice: render(table('invoice').get(obj.latest_invoice), new Set([...ex].filter((e) => e.startsWith('latest_invoice.')).map((e) => e.slice(15)))) };
  return obj;
}

// ---- routes ------------------------------------------------------------------------------------
const routes = [];
const route = (method, pattern, handler, publishable = false) => routes.push({ method, pattern: new RegExp(`^${pattern.replace(/:\w+/g, '([^/]+)')}$`), handler, publishable });

route('POST', '/v1/customers', (p) => create('customer', {
  email: p.email || null, name: p.name || null, description: p.description || null, phone: p.phone || null,
  metadata: merge({}, p.metadata), invoice_settings: { default_payment_method: null, custom_fields: null, footer: null }, balance: 0, currency: null, delinquent: false,
}));
route('GET', '/v1/customers/:id', (p, id) => get('customer', id, 'customer', 'customer'));
route('POST', '/v1/customers/:id', (p, id) => {
  const customer = get('customer', id, 'customer', 'customer');
  for (const k of ['email', 'name', 'description', 'phone']) if (p[k] !== undefined) customer[k] = p[k];
  merge(customer.metadata, p.metadata);
  const dpm = p.invoice_settings && p.invoice_settings.default_payment_method;
  if (dpm !== undefined) {
    if (dpm !== '') {
      const pm = table('payment_method').get(dpm);
      if (!pm || pm.customer !== customer.id) throw invalid(`The customer does not have a payment method with the ID ${dpm}. The payment method must be attached to the customer.`, 'invoice_settings[default_payment_method]');
    }
    customer.invoice_settings.default_payment_method = dpm || null;
  }
  return customer;
});

route('POST', '/v1/tokens', (p) => {
  const card = checkCard(p.card);
  return create('token', { type: 'card', used: false, client_ip: null, card: { id: `card_${randomId()}`, object: 'card', ...card } });
}, true);

route('POST', '/v1/payment_methods', (p) => {
  if (required(p.type, 'type') !== 'card') throw invalid(`Invalid payment method type: ${p.type}. This stand-in takes cards only.`, 'type');
  return create('payment_method', { type: 'card', card: checkCard(p.card), customer: null, metadata: merge({}, p.metadata), billing_details: { address: null, email: null, name: null, phone: null } });
}, true);
route('GET', '/v1/payment_methods/:id', (p, id) => get('payment_method', id, 'payment_method', 'PaymentMethod'));
route('GET', '/v1/payment_methods', (p) => {
  const customer = get('customer', required(p.customer, 'customer'), 'customer', 'customer');
  const items = [...table('payment_method').values()].filter((pm) => pm.customer === customer.id && (!p.type || pm.type === p.type)).sort((a, b) => b.created - a.created);
  return paginate('/v1/payment_methods', items, p);
});
route('POST', '/v1/payment_methods/:id/attach', (p, id) => {
  const pm = get('payment_method', id, 'payment_method', 'PaymentMethod');
  const customer = get('customer', required(p.customer, 'customer'), 'customer', 'customer');
  if (pm.customer && pm.customer !== customer.id) throw invalid('The payment method you provided has already been attached to a customer.', 'payment_method');
  pm.customer = customer.id;
  return pm;
});
route('POST', '/v1/payment_methods/:id/detach', (p, id) => {
  const pm = get('payment_method', id, 'payment_method', 'PaymentMethod');
  if (!pm.customer) throw invalid('The payment method you provided is not attached to a customer so detachment is impossible.', 'payment_method');
  const customer = table('customer').get(pm.customer);
  if (customer && customer.invoice_settings.default_payment_method === pm.id) customer.invoice_settings.default_payment_method = null;
  pm.customer = null;
  return pm;
});

route('POST', '/v1/products', (p) => create('product', {
  name: required(p.name, 'name'), active: p.active === undefined ? true : bool(p.active), description: p.description || null,
  images: [].concat(p.images || []), metadata: merge({}, p.metadata), default_price: null, type: 'service', updated: now(),
}));
route('GET', '/v1/products/:id', (p, id) => get('product', id, 'product', 'product'));
route('POST', '/v1/products/:id', (p, id) => {
  const product = get('product', id, 'product', 'product');
  if (p.name !== undefined) product.name = required(p.name, 'name');
  if (p.active !== undefined) product.active = bool(p.active);
  if (p.images !== undefined) product.images = [].concat(p.images);
  merge(product.metadata, p.metadata);
  product.updated = now();
  return product;
});
route('DELETE', '/v1/products/:id', (p, id) => {
  const product = get('product', id, 'product', 'product');
  if ([...table('price').values()].some((price) => price.product === id)) throw invalid('This product cannot be deleted because it has one or more user-created prices.', 'id');
  product.deleted = true;
  return { id, object: 'product', deleted: true };
});

function createPrice(p, id) {
  const product = get('product', required(p.product, 'product'), 'product', 'product');
  const currency = String(required(p.currency, 'currency'));
  if (!/^[a-z]{3}$/.test(currency)) throw invalid(`Invalid currency: ${currency}. Stripe currently supports these currencies: eur, gbp, usd, ...`, 'currency');
  if ((p.unit_amount === undefined) === (p.unit_amount_decimal === undefined)) throw invalid('You must pass exactly one of unit_amount or unit_amount_decimal.', 'unit_amount');
  let amount = null, decimal;
  if (p.unit_amount !== undefined) { amount = int(p.unit_amount, 'unit_amount'); decimal = String(amount); }
  else {
    decimal = String(p.unit_amount_decimal);
    if (!/^\d+(\.\d{1,12})?$/.test(decimal)) throw invalid(`Invalid decimal: ${decimal}`, 'unit_amount_decimal');
    decimal = String(Number(decimal));
    if (Number.isInteger(Number(decimal))) amount = Number(decimal);
  }
  if (amount !== null && amount < 0) throw invalid('This value must be greater than or equal to 0.', 'unit_amount');
  let recurring = null;
  if (p.recurring) {
    if (!['day', 'week', 'month', 'year'].includes(p.recurring.interval)) throw invalid(`Invalid recurring[interval]: must be one of day, month, week, or year`, 'recurring[interval]');
    recurring = { interval: p.recurring.interval, interval_count: Number(p.recurring.interval_count || 1), usage_type: 'licensed', meter: null, trial_period_days: null };
  }
  return create('price', {
    active: p.active === undefined ? true : bool(p.active), currency, product: product.id, unit_amount: amount, unit_amount_decimal: decimal,
    recurring, type: recurring ? 'recurring' : 'one_time', billing_scheme: 'per_unit', lookup_key: p.lookup_key || null,
    nickname: p.nickname || null, metadata: merge({}, p.metadata), tax_behavior: 'unspecified',
  }, id);
}
route('POST', '/v1/prices', (p) => createPrice(p));
route('GET', '/v1/prices/:id', (p, id) => get('price', id, 'price', 'price'));
route('POST', '/v1/prices/:id', (p, id) => {
  const price = get('price', id, 'price', 'price');
  if (p.lookup_key !== undefined && p.lookup_key !== '') {
    const other = [...table('price').values()].find((x) => x.lookup_key === p.lookup_key && x.id !== id);
    if (other && !bool(p.transfer_lookup_key)) throw invalid(`A price (\`${other.id}\`) already uses that lookup key.`, 'lookup_key');
    if (other) other.lookup_key = null;
  }
  if (p.lookup_key !== undefined) price.lookup_key = p.lookup_key || null;
  if (p.active !== undefined) price.active = bool(p.active);
  if (p.nickname !== undefined) price.nickname = p.nickname || null;
  merge(price.metadata, p.metadata);
  return price;
});

route('POST', '/v1/coupons', (p) => {
  const duration = required(p.duration, 'duration');
  if (!['once', 'repeating', 'forever'].includes(duration)) throw invalid(`Invalid duration: must be one of forever, once, or repeating`, 'duration');
  if ((p.amount_off === undefined) === (p.percent_off === undefined)) throw invalid('You must pass either amount_off or percent_off.', 'amount_off');
  let amountOff = null, percentOff = null, currency = null;
  if (p.amount_off !== undefined) {
    amountOff = int(p.amount_off, 'amount_off');
    if (amountOff < 1) throw invalid('Invalid positive integer', 'amount_off');
    currency = String(required(p.currency, 'currency'));
    if (!/^[a-z]{3}$/.test(currency)) throw invalid(`Invalid currency: ${currency}.`, 'currency');
  } else {
    percentOff = Number(p.percent_off);
    if (!(percentOff > 0 && percentOff <= 100)) throw invalid('Invalid percent_off: must be greater than 0 and at most 100.', 'percent_off');
  }
  if (duration === 'repeating') required(p.duration_in_months, 'duration_in_months');
  if (p.id && table('coupon').has(p.id)) throw invalid('Coupon already exists.', 'id', 'resource_already_exists');
  return create('coupon', { amount_off: amountOff, percent_off: percentOff, currency, duration, duration_in_months: duration === 'repeating' ? Number(p.duration_in_months) : null, name: p.name || null, valid: true, times_redeemed: 0, max_redemptions: null, redeem_by: null, metadata: merge({}, p.metadata) }, p.id);
});
route('GET', '/v1/coupons/:id', (p, id) => get('coupon', id, 'coupon', 'coupon'));

route('POST', '/v1/subscriptions', (p) => createSubscription(p));
route('GET', '/v1/subscriptions/:id', (p, id) => render(get('subscription', id, 'subscription', 'subscription'), expands(p)));
route('POST', '/v1/subscriptions/:id', (p, id) => {
  const sub = get('subscription', id, 'subscription', 'subscription');
  const others = Object.keys(p).filter((k) => !['metadata', 'expand', 'cancellation_details'].includes(k));
  if (sub.status === 'canceled' && others.length) throw invalid('A canceled subscription can only update its cancellation_details and metadata.', others[0]);
  merge(sub.metadata, p.metadata);
  if (p.cancel_at_period_end !== undefined) {
    sub.cancel_at_period_end = bool(p.cancel_at_period_end);
    sub.cancel_at = sub.cancel_at_period_end ? sub.items.data[0].current_period_end : null;
  }
  if (p.default_payment_method !== undefined) sub.default_payment_method = p.default_payment_method || null;
  return render(sub, expands(p));
});
route('DELETE', '/v1/subscriptions/:id', (p, id) => {
  const sub = get('subscription', id, 'subscription', 'subscription');
  if (sub.status === 'canceled') throw invalid(`No such subscription: '${id}'. It has been canceled.`, 'id', 'resource_missing');
  Object.assign(sub, { status: 'canceled', canceled_at: now(), ended_at: now(), cancellation_details: { reason: 'cancellation_requested', comment: (p.cancellation_details && p.cancellation_details.comment) || null, feedback: null } });
  const invoice = table('invoice').get(sub.latest_invoice);
  if (invoice && invoice.status === 'open') invoice.status = 'void';
  return sub;
});

route('GET', '/v1/invoices/:id', (p, id) => render(get('invoice', id, 'invoice', 'invoice'), expands(p)));

route('POST', '/v1/payment_intents', (p) => {
  const amount = int(required(p.amount, 'amount'), 'amount');
  if (amount < 1) throw invalid('This value must be greater than or equal to 1.', 'amount');
  const currency = String(required(p.currency, 'currency')).toLowerCase();
  if (!/^[a-z]{3}$/.test(currency)) throw invalid(`Invalid currency: ${currency}.`, 'currency');
  const customer = p.customer ? get('customer', p.customer, 'customer', 'customer').id : null;
  if (p.setup_future_usage !== undefined && !['on_session', 'off_session'].includes(p.setup_future_usage)) throw invalid('Invalid setup_future_usage: must be one of on_session or off_session', 'setup_future_usage');
  const intent = create('payment_intent', {
    amount, amount_received: 0, currency, customer, status: 'requires_payment_method', payment_method: null,
    payment_method_types: [].concat(p.payment_method_types || ['card']), metadata: merge({}, p.metadata),
    setup_future_usage: p.setup_future_usage || null, description: p.description || null,
  });
  intent.client_secret = `${intent.id}_secret_${randomId()}`;
  return intent;
});
route('GET', '/v1/payment_intents/:id', (p, id) => get('payment_intent', id, 'payment_intent', 'payment_intent'));

route('POST', '/v1/checkout/sessions', (p) => {
  const mode = required(p.mode, 'mode');
  if (!['payment', 'setup', 'subscription'].includes(mode)) throw invalid('Invalid mode: must be one of payment, setup, or subscription', 'mode');
  required(p.success_url, 'success_url');
  const customer = p.customer ? get('customer', p.customer, 'customer', 'customer') : null;
  if (p.customer_update && !customer) throw invalid('`customer_update` can only be used with `customer`.', 'customer_update');
  const items = [].concat(p.line_items || []);
  if (mode !== 'setup' && !items.length) throw invalid('Missing required param: line_items.', 'line_items', 'parameter_missing');
  const lines = items.map((it, i) => {
    const price = get('price', it.price, `line_items[${i}][price]`, 'price');
    if (!price.active) throw invalid('The price specified is inactive. This field only accepts active prices.', `line_items[${i}][price]`);
    if (mode === 'subscription' && !price.recurring) throw invalid('You must provide at least one recurring price in `subscription` mode when using prices.', `line_items[${i}][price]`);
    return { price, quantity: it.quantity !== undefined ? int(it.quantity, `line_items[${i}][quantity]`) : 1 };
  });
  const currency = lines.length ? lines[0].price.currency : null;
  const subtotal = lines.reduce((s, l) => s + unitAmount(l.price) * l.quantity, 0);
  const discounts = [].concat(p.discounts || []).map((d, i) => {
    const coupon = get('coupon', d.coupon, `discounts[${i}][coupon]`, 'coupon');
    if (coupon.amount_off && coupon.currency !== currency) throw invalid(`The coupon \`${coupon.id}\` is in ${coupon.currency} and can't be applied to a session in ${currency}.`, `discounts[${i}][coupon]`);
    return coupon;
  });
  const off = discounts.reduce((s, c) => s + (c.amount_off || Math.round(subtotal * (c.percent_off || 0) / 100)), 0);
  const session = create('checkout.session', {
    mode, status: 'open', payment_status: 'unpaid', customer: customer ? customer.id : null, customer_email: p.customer_email || null,
    success_url: p.success_url, cancel_url: p.cancel_url || null, currency, amount_subtotal: subtotal, amount_total: Math.max(0, subtotal - off),
    discounts: discounts.map((c) => ({ coupon: c.id, promotion_code: null })), metadata: merge({}, p.metadata),
    payment_method_types: [].concat(p.payment_method_types || ['card']), automatic_tax: { enabled: bool(p.automatic_tax && p.automatic_tax.enabled), status: null },
    subscription: null, payment_intent: null, expires_at: now() + 86400,
    subscription_data: mode === 'subscription' ? { metadata: merge({}, p.subscription_data && p.subscription_data.metadata) } : undefined,
  });
  session.url = `${BASE}/c/pay/${session.id}`;
  session.line_items = list(`/v1/checkout/sessions/${session.id}/line_items`, lines.map((l) => ({ id: `li_${randomId()}`, object: 'item', price: l.price, quantity: l.quantity, amount_subtotal: unitAmount(l.price) * l.quantity, currency })));
  return renderSession(session, new Set());
});
const renderSession = (s, ex) => { const { line_items, subscription_data, ...rest } = s; return ex.has('line_items') ? { ...rest, line_items } : rest; };
route('GET', '/v1/checkout/sessions/:id', (p, id) => renderSession(get('checkout.session', id, 'session', 'checkout.session'), expands(p)));

// The page a Checkout session URL opens: shows what is due and takes no payment.
function checkoutPage(res, id) {
  const s = table('checkout.session').get(id);
  res.writeHead(s ? 200 : 404, { 'Content-Type': 'text/html; charset=utf-8' });
  res.end(s ? `<!doctype html><title>Checkout</title><h1>Checkout (local stand-in)</h1><p>Session ${s.id}: ${s.status}, ${s.payment_status}.</p><p>Due: ${(s.amount_total / 100).toFixed(2)} ${String(s.currency).toUpperCase()}</p><p>No payment is taken here.</p>` : 'No such session');
}

// Signs an event payload the way Stripe signs webhooks.
function sign(body) {
  const { payload, secret } = body;
  if (typeof payload !== 'string' || !secret) throw invalid('Give "payload" (the event JSON text) and "secret".', 'payload');
  const t = body.timestamp ? Number(body.timestamp) : now();
  const v1 = crypto.createHmac('sha256', secret).update(`${t}.${payload}`, 'utf8').digest('hex');
  return { header: `t=${t},v1=${v1}`, timestamp: t };
}

// ---- server ------------------------------------------------------------------------------------
function send(res, status, body) {
  res.writeHead(status, { 'Content-Type': 'application/json', 'Request-Id': `req_${randomId(14)}`, 'Stripe-Version': res.apiVersion || '' });
  res.end(JSON.stringify(body));
}

const server = http.createServer((req, res) => {
  let text = '';
  req.setEncoding('utf8');
  req.on('data', (c) => { text += c; });
  req.on('end', () => {
    const url = new URL(req.url, BASE);
    res.apiVersion = req.headers['stripe-version'];
    try {
      if (req.method === 'GET' && url.pathname.startsWith('/c/pay/')) return checkoutPage(res, url.pathname.slice(7));
      if (req.method === 'GET' && url.pathname === '/health') return send(res, 200, { ok: true });
      if (req.method === 'POST' && url.pathname === '/_stand-in/sign') return send(res, 200, sign(JSON.parse(text || '{}')));
      const r = routes.find((x) => x.method === req.method && x.pattern.test(url.pathname));
      if (!r) throw new StripeError(404, 'invalid_request_error', `Unrecognized request URL (${req.method}: ${url.pathname}).`);
      const auth = /^Bearer (\S+)$/.exec(req.headers.authorization || '');
      if (!auth || !/^(sk|rk|pk)_(test|live)_\S+$/.test(auth[1])) throw new StripeError(401, 'invalid_request_error', `Invalid API Key provided: ${auth ? auth[1] : '(none)'}`);
      if (auth[1].startsWith('pk_') && !r.publishable) throw new StripeError(401, 'invalid_request_error', 'This API call cannot be made with a publishable API key. Please use a secret API key.');
      const params = req.method === 'GET' || req.method === 'DELETE' ? parseForm(url.search.slice(1)) : parseForm(text);
      const ids = r.pattern.exec(url.pathname).slice(1).map(decodeURIComponent);
      send(res, 200, r.handler(params, ...ids));
    } catch (e) {
      if (!(e instanceof StripeError)) { console.error(e); e = new StripeError(500, 'api_error', e.message); }
      send(res, e.status, { error: { type: e.type, message: e.message, code: e.code, param: e.param, doc_url: e.code ? `https://stripe.com/docs/error-codes/${e.code.replace(/_/g, '-')}` : undefined } });
    } finally {
      console.log(`[stripe] ${req.method} ${url.pathname} -> ${res.statusCode}`);
    }
  });
});

// The products and prices of the shipped packages exist from the start, as they do in the real account.
function loadSeed(dir) {
  if (!dir) return;
  const read = (name) => { const f = path.join(dir, name); return fs.existsSync(f) ? EJSON.parse(fs.readFileSync(f, 'utf8'), { relaxed: true }) : []; };
  const packages = read('SystemPackage.json'), prices = read('SystemPackagePrice.json');
  const idOf = (v) => (v && typeof v === 'object' && v.toHexString ? v.toHexString() : String(v));
  for (const pkg of packages) if (pkg.StripeProductID) create('product', { name: pkg.PackageName, active: true, description: null, images: [], metadata: {}, default_price: null, type: 'service', updated: now() }, pkg.StripeProductID);
  for (const pr of prices) {
    const pkg = packages.find((x) => idOf(x._id) === String(pr.SystemPackageID));
    if (!pr.PriceID || !pkg || !pkg.StripeProductID) continue;
    createPrice({ product: pkg.StripeProductID, currency: String(pr.CurrencyName).toLowerCase(), unit_amount: String(Math.round(Number(pr.Price.toString()) * 100)), recurring: { interval: pr.IsMonthly ? 'month' : 'year' } }, pr.PriceID);
  }
  console.log(`[stripe] loaded ${table('product').size} products and ${table('price').size} prices from ${dir}`);
}
loadSeed(arg('seed'));
server.listen(PORT, HOST, () => console.log(`[stripe] listening on ${BASE}`));
