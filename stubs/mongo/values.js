// Value handling for the MongoDB stand-in: documents are stored as the driver sent them (bson's JS
// classes: Int32, Double, Long, Decimal128, ObjectId, Date, BSONRegExp, ...). mingo evaluates queries
// on "views" of them, where every number is a plain JS number and regexes are JS RegExps; results
// are turned back into BSON types by restore(), which keeps a value's original type when it is
// unchanged and otherwise picks the type that field name has had in stored data (see noteTypes).
const { ObjectId, Decimal128, Long, Int32, Double, BSONRegExp, EJSON } = require('bson');
const { Context, evalExpr } = require('mingo/core');

const NUMERIC = new Set(['Int32', 'Double', 'Long', 'Decimal128']);
const RANK = { Int32: 0, Long: 1, Double: 2, Decimal128: 3 };
const wider = (a, b) => ((RANK[a] ?? -1) >= (RANK[b] ?? -1) ? a : b);

const isPlain = (v) => v !== null && typeof v === 'object' && !Array.isArray(v) && !(v instanceof Date) &&
  !(v instanceof RegExp) && v._bsontype === undefined;
const lastSegment = (key) => String(key).split('.').pop();

function makeRegExp(pattern, options = '') {
  if (options.includes('x')) pattern = pattern.replace(/\\.|\s+|#[^\n]*/g, (m) => (m[0] === '\\' ? m : ''));
  const flags = [...new Set(options)].filter((c) => 'imsu'.includes(c)).join('');
  return new RegExp(pattern, flags);
}

// BSON value -> value mingo can evaluate. Always builds new objects and arrays.
function toView(v) {
  if (v === null || typeof v !== 'object') return v;
  if (Array.isArray(v)) return v.map(toView);
  switch (v._bsontype) {
    case undefined: break;
    case 'Int32': case 'Double': return v.value;
    case 'Long': return v.toNumber();
    case 'Decimal128': return Number(v.toString());
    case 'BSONRegExp': return makeRegExp(v.pattern, v.options);
    default: return v; // ObjectId, Binary, Timestamp, ... are compared by mingo through toString()
  }
  if (v instanceof Date || v instanceof RegExp) return v;
  const out = {};
  for (const k of Object.keys(v)) out[k] = toView(v[k]);
  return out;
}

// Field name -> widest numeric BSON type seen for it in stored data.
const HINTS = new Map();

function noteHint(hints, key, type) {
  if (key == null || !(type in RANK)) return;
  const k = lastSegment(key);
  hints.set(k, wider(hints.get(k), type));
}

function noteTypes(v, key = null, hints = HINTS) {
  if (v === null || typeof v !== 'object') return;
  if (Array.isArray(v)) return v.forEach((x) => noteTypes(x, key, hints));
  if (v._bsontype) return noteHint(hints, key, v._bsontype);
  if (v instanceof Date) return;
  for (const k of Object.keys(v)) noteTypes(v[k], k.startsWith('$') ? key : k, hints);
}

// Hints for an update: the types of the values in the update document win over the stored ones.
function updateHints(u) {
  const own = new Map();
  noteTypes(u, null, own);
  return new Map([...HINTS, ...own]);
}

// Hints for an aggregation's computed fields: an output field gets the type of the fields its
// expression refers to ({Total: {$sum: "$Price"}} -> Total is Decimal128 when Price is).
function pipelineHints(pipeline) {
  const hints = new Map(HINTS);
  const typeIn = (e) => {
    let best;
    const visit = (x) => {
      let t;
      if (typeof x === 'string' && x.startsWith('$') && !x.startsWith('$$')) t = hints.get(lastSegment(x.slice(1)));
      else if (x && typeof x === 'object' && NUMERIC.has(x._bsontype)) t = x._bsontype;
      else if (Array.isArray(x)) x.forEach(visit);
      else if (isPlain(x)) Object.values(x).forEach(visit);
      best = wider(best, t);
    };
    visit(e);
    return best;
  };
  const walk = (node) => {
    if (Array.isArray(node)) return node.forEach(walk);
    if (!isPlain(node)) return;
    for (const [k, v] of Object.entries(node)) {
      if (!k.startsWith('$')) noteHint(hints, k, typeIn(v));
      walk(v);
    }
  };
  walk(pipeline);
  return hints;
}

function decimalString(n) {
  return Number.isFinite(n) ? String(Number(n.toPrecision(15))) : String(n);
}

function typedNumber(n, t) {
  if (t === 'Decimal128') return Decimal128.fromString(decimalString(n));
  if (!Number.isInteger(n) || t === 'Double') return new Double(n);
  if (t !== 'Long' && n >= -2147483648 && n <= 2147483647) return new Int32(n);
  return Long.fromNumber(n);
}

// View value -> BSON value. `orig` is the stored value at the same place (if any): it is kept when
// the value did not change; a changed number gets the wider of its old type and the field's hint.
function restore(v, orig, key = null, hints = HINTS) {
  if (typeof v === 'number') {
    const origType = orig && NUMERIC.has(orig._bsontype) ? orig._bsontype : undefined;
    if (origType && toView(orig) === v) return orig;
    return typedNumber(v, wider(origType, key == null ? undefined : hints.get(lastSegment(key))));
  }
  if (v === null || typeof v !== 'object') return v;
  if (v instanceof RegExp) return new BSONRegExp(v.source, v.flags.split('').sort().join(''));
  if (Array.isArray(v)) return v.map((x, i) => restore(x, Array.isArray(orig) ? orig[i] : undefined, key, hints));
  if (v instanceof Date || v._bsontype) return v;
  const o = isPlain(orig) ? orig : {};
  const out = {};
  for (const k of Object.keys(v)) if (v[k] !== undefined) out[k] = restore(v[k], o[k], k, hints);
  return out;
}

// Key identifying an _id value (ObjectId, string, number, document, ...).
const idKey = (v) => EJSON.stringify(toView(v === undefined ? null : v), { relaxed: true });

// ---- mingo operators that are missing or differ from MongoDB ------------------------------------
const expressionOps = require('mingo/operators/expression');

function toStr(v) {
  if (v === null || v === undefined) return null;
  if (v instanceof Date) return v.toISOString();
  if (v._bsontype === 'ObjectId') return v.toHexString();
  return String(v);
}
function toOid(v) {
  if (v === null || v === undefined) return null;
  return v._bsontype === 'ObjectId' ? v : new ObjectId(String(v));
}
const custom = {
  $toString: (obj, expr, options) => toStr(evalExpr(obj, expr, options)),
  $toObjectId: (obj, expr, options) => toOid(evalExpr(obj, expr, options)),
  $toLower: (obj, expr, options) => (toStr(evalExpr(obj, expr, options)) ?? '').toLowerCase(),
  $toUpper: (obj, expr, options) => (toStr(evalExpr(obj, expr, options)) ?? '').toUpperCase(),
  $strcasecmp: (obj, expr, options) => {
    const [a, b] = evalExpr(obj, expr, options).map((s) => (toStr(s) ?? '').toUpperCase());
    return a < b ? -1 : a > b ? 1 : 0;
  },
  $indexOfCP: (obj, expr, options) => {
    const [s, sub, start = 0, end] = evalExpr(obj, expr, options);
    if (s === null || s === undefined) return null;
    const chars = Array.from(s), subChars = Array.from(sub);
    const stop = Math.min(end ?? chars.length, chars.length) - subChars.length;
    for (let i = start; i <= stop; i++) {
      if (subChars.every((c, j) => chars[i + j] === c)) return i;
    }
    return -1;
  },
  $convert: (obj, expr, options) => {
    const to = evalExpr(obj, expr.to, options);
    if (to !== 'string' && to !== 'objectId') return expressionOps.$convert(obj, expr, options);
    const input = evalExpr(obj, expr.input, options);
    if (input === null || input === undefined) return 'onNull' in expr ? evalExpr(obj, expr.onNull, options) : null;
    try { return to === 'string' ? toStr(input) : toOid(input); } catch (e) {
      if ('onError' in expr) return evalExpr(obj, expr.onError, options);
      throw e;
    }
  },
};

const CONTEXT = Context.init({
  accumulator: require('mingo/operators/accumulator'),
  expression: { ...expressionOps, ...custom },
  pipeline: require('mingo/operators/pipeline'),
  projection: require('mingo/operators/projection'),
  query: require('mingo/operators/query'),
  window: require('mingo/operators/window'),
});

module.exports = { toView, restore, noteTypes, updateHints, pipelineHints, idKey, isPlain, CONTEXT };
