// In-memory databases and the commands of the MongoDB stand-in. Each handler takes the command
// document (as deserialized from the wire) and returns the reply document.
const { BSON, EJSON, ObjectId, Long } = require('bson');
const { Aggregator } = require('mingo/aggregator');
const { update: mingoUpdate } = require('mingo/updater');
const { toView, restore, noteTypes, updateHints, pipelineHints, idKey, isPlain, CONTEXT } = require('./values');

const MAX_BSON = 16 * 1024 * 1024;
const INDEX = Symbol('index'); // position of a view's document in its collection

class CommandError extends Error {
  constructor(code, codeName, message) { super(message); this.code = code; this.codeName = codeName; }
}

// ---- storage -------------------------------------------------------------------------------------
const databases = new Map(); // db name -> Map(collection name -> Collection)

class Collection {
  constructor(db, name) {
    this.db = db; this.name = name; this.docs = []; this.ids = new Map();
    this.indexes = [{ v: 2, key: { _id: 1 }, name: '_id_' }];
  }
  get ns() { return `${this.db}.${this.name}`; }
  insert(doc) {
    if (Object.keys(doc)[0] !== '_id') doc = withIdFirst(doc, doc._id === undefined ? new ObjectId() : doc._id);
    const key = idKey(doc._id);
    if (this.ids.has(key)) {
      throw new CommandError(11000, 'DuplicateKey',
        `E11000 duplicate key error collection: ${this.ns} index: _id_ dup key: { _id: ${key} }`);
    }
    this.docs.push(doc); this.ids.set(key, doc); noteTypes(doc);
    return doc;
  }
  replaceAt(i, doc) {
    this.ids.delete(idKey(this.docs[i]._id));
    this.docs[i] = doc; this.ids.set(idKey(doc._id), doc); noteTypes(doc);
  }
  removeAt(indexes) {
    const gone = new Set(indexes);
    for (const i of gone) this.ids.delete(idKey(this.docs[i]._id));
    this.docs = this.docs.filter((_, i) => !gone.has(i));
  }
}

function getCollection(db, name, create = false) {
  if (!databases.has(db)) { if (!create) return null; databases.set(db, new Map()); }
  const colls = databases.get(db);
  if (!colls.has(name) && create) colls.set(name, new Collection(db, name));
  return colls.get(name) || null;
}

function mingoOptions(db) {
  return {
    context: CONTEXT,
    collectionResolver: (name) => (getCollection(db, name)?.docs || []).map(toView),
  };
}

function runPipeline(views, pipeline, db) {
  return new Aggregator(toView(pipeline), mingoOptions(db)).run(views);
}

// Views of stored documents, cached: a stored document is never changed in place (updates store a
// new object), and $match/$sort/$skip/$limit do not modify their input.
const VIEWS = new WeakMap();
function viewOf(doc) {
  let view = VIEWS.get(doc);
  if (!view) VIEWS.set(doc, (view = toView(doc)));
  return view;
}

// Indexes of the documents matching filter, in sort order, after skip and limit.
function select(coll, filter, { sort, skip, limit } = {}, db) {
  if (!coll) return [];
  const keys = Object.keys(filter || {});
  if (keys.length === 1 && keys[0] === '_id' && !isPlain(filter._id) && filter._id?._bsontype !== 'BSONRegExp' && !Array.isArray(filter._id)) {
    const doc = coll.ids.get(idKey(filter._id)); // fast path for the common {_id: value}
    return doc && !(skip > 0) ? [coll.docs.indexOf(doc)] : [];
  }
  const pipeline = [];
  if (filter && Object.keys(filter).length) pipeline.push({ $match: filter });
  if (sort && Object.keys(sort).length) pipeline.push({ $sort: sort });
  if (skip > 0) pipeline.push({ $skip: skip });
  if (limit > 0) pipeline.push({ $limit: limit });
  const views = coll.docs.map((d, i) => Object.assign(viewOf(d), { [INDEX]: i }));
  return runPipeline(views, pipeline, db).map((v) => v[INDEX]);
}

function project(doc, projection, db) {
  if (!doc || !projection || !Object.keys(projection).length) return doc;
  return restore(runPipeline([toView(doc)], [{ $project: projection }], db)[0], doc);
}

// ---- cursors ---------------------------------------------------------------------------------------
const cursors = new Map(); // id string -> { ns, docs }
let nextCursorId = 1;

function takeBatch(docs, size) {
  let n = 0, bytes = 0;
  while (n < docs.length && n < size) {
    bytes += BSON.calculateObjectSize(docs[n]);
    if (n > 0 && bytes > MAX_BSON - 64 * 1024) break;
    n++;
  }
  return [docs.slice(0, n), docs.slice(n)];
}

function cursorReply(ns, docs, batchSize, singleBatch = false) {
  const [first, rest] = takeBatch(docs, batchSize ?? 101);
  let id = Long.ZERO;
  if (rest.length && !singleBatch) {
    id = Long.fromNumber(nextCursorId++);
    cursors.set(id.toString(), { ns, docs: rest });
  }
  return { cursor: { firstBatch: first, id, ns }, ok: 1 };
}

// ---- helpers ---------------------------------------------------------------------------------------
const num = (v) => (v === null || v === undefined ? undefined : typeof v === 'number' ? v : Number(toView(v)));
const isOperatorDoc = (u) => Object.keys(u).some((k) => k.startsWith('$'));

function setPath(obj, path, value) {
  const parts = path.split('.');
  let o = obj;
  for (const p of parts.slice(0, -1)) o = isPlain(o[p]) ? o[p] : (o[p] = {});
  o[parts[parts.length - 1]] = value;
}

// Equality fields of a query, which seed the document an upsert inserts.
function equalityFields(q, into = {}) {
  for (const [k, v] of Object.entries(q || {})) {
    if (k === '$and') v.forEach((c) => equalityFields(c, into));
    else if (k.startsWith('$') || v?._bsontype === 'BSONRegExp') continue;
    else if (isPlain(v) && isOperatorDoc(v)) { if ('$eq' in v) setPath(into, k, v.$eq); }
    else setPath(into, k, v);
  }
  return into;
}

const withIdFirst = (doc, id) => { const { _id, ...rest } = doc; return { _id: id, ...rest }; };
const sameBson = (a, b) => Buffer.from(BSON.serialize(a)).equals(Buffer.from(BSON.serialize(b)));

// The document `old` becomes under update `u` (replacement, operators or pipeline).
function updatedDoc(old, q, u, arrayFilters, db, inserting) {
  const hints = updateHints(u);
  if (Array.isArray(u)) return restore(runPipeline([toView(old)], u, db)[0], old, null, hints);
  if (!isOperatorDoc(u)) {
    if (u._id !== undefined && old._id !== undefined && idKey(u._id) !== idKey(old._id)) {
      throw new CommandError(66, 'ImmutableField', "Performing an update on the path '_id' would modify the immutable field '_id'");
    }
    return old._id === undefined ? u : withIdFirst(u, old._id);
  }
  const { $setOnInsert, ...modifier } = u;
  if (inserting && $setOnInsert) modifier.$set = { ...modifier.$set, ...$setOnInsert };
  const view = toView(old);
  if (Object.keys(modifier).length) {
    mingoUpdate(view, toView(modifier), toView(arrayFilters || []), inserting ? {} : toView(q),
      { queryOptions: mingoOptions(db) });
  }
  return restore(view, old, null, hints);
}

// Applies one update statement. Returns counts plus the first document before and after.
function applyUpdate(coll, q, u, { multi, upsert, arrayFilters, sort }, db) {
  let found = select(coll, q, { sort }, db);
  if (!multi) found = found.slice(0, 1);
  if (!found.length) {
    if (!upsert) return { n: 0, nModified: 0 };
    const seed = equalityFields(q);
    let doc = isOperatorDoc(u) || Array.isArray(u) ? updatedDoc(seed, q, u, arrayFilters, db, true) : u;
    doc = withIdFirst(doc, doc._id ?? seed._id ?? new ObjectId());
    coll.insert(doc);
    return { n: 1, nModified: 0, upsertedId: doc._id, after: doc };
  }
  let nModified = 0, before, after;
  for (const i of found) {
    const old = coll.docs[i];
    const doc = updatedDoc(old, q, u, arrayFilters, db, false);
    if (!sameBson(old, doc)) { coll.replaceAt(i, doc); nModified++; }
    if (!before) { before = old; after = doc; }
  }
  return { n: found.length, nModified, before, after };
}

// Runs statements one by one; ordered writes stop at the first error.
function writeBatch(name, statements, ordered, run) {
  const writeErrors = [];
  statements.forEach((s, index) => {
    if (ordered !== false && writeErrors.length) return;
    try { run(s, index); } catch (e) {
      if (!(e instanceof CommandError)) console.error(`[mongo] ${name}: ${e.message}`);
      writeErrors.push({ index, code: e.code || 2, errmsg: e.message });
    }
  });
  return writeErrors.length ? { writeErrors } : {};
}

// ---- commands ----------------------------------------------------------------------------------------
function hello(cmd, db, conn) {
  return {
    helloOk: true, ismaster: true, isWritablePrimary: true,
    maxBsonObjectSize: MAX_BSON, maxMessageSizeBytes: 48000000, maxWriteBatchSize: 100000,
    localTime: new Date(), logicalSessionTimeoutMinutes: 30, connectionId: conn.id,
    minWireVersion: 0, maxWireVersion: 21, readOnly: false, ok: 1,
  };
}

const commands = {
  hello, isMaster: hello, ismaster: hello,
  ping: () => ({ ok: 1 }),
  buildInfo: () => ({ version: '7.0.0', gitVersion: 'stand-in', versionArray: [7, 0, 0, 0], bits: 64, maxBsonObjectSize: MAX_BSON, ok: 1 }),
  getParameter: () => ({ featureCompatibilityVersion: { version: '7.0' }, ok: 1 }),
  endSessions: () => ({ ok: 1 }),
  killSessions: () => ({ ok: 1 }),
  connectionStatus: () => ({ authInfo: { authenticatedUsers: [], authenticatedUserRoles: [] }, ok: 1 }),

  find(cmd, db) {
    const coll = getCollection(db, cmd.find);
    const limit = num(cmd.limit) || 0;
    const found = select(coll, cmd.filter, { sort: cmd.sort, skip: num(cmd.skip), limit: Math.abs(limit) }, db);
    const docs = found.map((i) => project(coll.docs[i], cmd.projection, db));
    return cursorReply(`${db}.${cmd.find}`, docs, num(cmd.batchSize), cmd.singleBatch || limit < 0);
  },

  getMore(cmd) {
    const id = cmd.getMore.toString();
    const cursor = cursors.get(id);
    if (!cursor) throw new CommandError(43, 'CursorNotFound', `cursor id ${id} not found`);
    const [batch, rest] = takeBatch(cursor.docs, num(cmd.batchSize) || Infinity);
    cursor.docs = rest;
    if (!rest.length) cursors.delete(id);
    return { cursor: { nextBatch: batch, id: rest.length ? cmd.getMore : Long.ZERO, ns: cursor.ns }, ok: 1 };
  },

  killCursors(cmd) {
    const ids = (cmd.cursors || []).map((c) => c.toString());
    const killed = ids.filter((id) => cursors.delete(id));
    return { cursorsKilled: killed.map((id) => Long.fromString(id)), cursorsNotFound: [], cursorsAlive: [], cursorsUnknown: [], ok: 1 };
  },

  aggregate(cmd, db) {
    const name = typeof cmd.aggregate === 'string' ? cmd.aggregate : null;
    const coll = name ? getCollection(db, name) : null;
    const pipeline = cmd.pipeline || [];
    // Leading $match stages run on the cached views; the rest on fresh copies of the matches.
    let lead = 0;
    while (lead < pipeline.length && Object.keys(pipeline[lead])[0] === '$match') lead++;
    const filter = { $and: [{}, ...pipeline.slice(0, lead).map((s) => s.$match)] };
    const views = select(coll, filter, {}, db).map((i) => toView(coll.docs[i]));
    const hints = pipelineHints(pipeline);
    const out = runPipeline(views, pipeline.slice(lead), db).map((v) => {
      const orig = coll && isPlain(v) && v._id !== undefined ? coll.ids.get(idKey(v._id)) : undefined;
      return restore(v, orig, null, hints);
    });
    return cursorReply(`${db}.${name || '$cmd.aggregate'}`, out, num(cmd.cursor?.batchSize));
  },

  count(cmd, db) {
    const coll = getCollection(db, cmd.count);
    return { n: select(coll, cmd.query, { skip: num(cmd.skip), limit: Math.abs(num(cmd.limit) || 0) }, db).length, ok: 1 };
  },

  distinct(cmd, db) {
    const coll = getCollection(db, cmd.distinct);
    const values = new Map();
    const collect = (v, parts) => {
      if (Array.isArray(v) && !(parts.length && /^\d+$/.test(parts[0]))) return v.forEach((x) => collect(x, parts));
      if (!parts.length) { if (v !== undefined) values.set(idKey(v), v); return; }
      if (v !== null && typeof v === 'object') collect(v[parts[0]], parts.slice(1));
    };
    for (const i of select(coll, cmd.query, {}, db)) collect(coll.docs[i], cmd.key.split('.'));
    return { values: [...values.values()], ok: 1 };
  },

  insert(cmd, db) {
    const coll = getCollection(db, cmd.insert, true);
    let n = 0;
    const errors = writeBatch('insert', cmd.documents || [], cmd.ordered, (doc) => { coll.insert(doc); n++; });
    return { n, ...errors, ok: 1 };
  },

  update(cmd, db) {
    const coll = getCollection(db, cmd.update, true);
    let n = 0, nModified = 0;
    const upserted = [];
    const errors = writeBatch('update', cmd.updates || [], cmd.ordered, (s, index) => {
      const r = applyUpdate(coll, s.q, s.u, s, db);
      n += r.n; nModified += r.nModified;
      if (r.upsertedId !== undefined) upserted.push({ index, _id: r.upsertedId });
    });
    return { n, nModified, ...(upserted.length ? { upserted } : {}), ...errors, ok: 1 };
  },

  delete(cmd, db) {
    const coll = getCollection(db, cmd.delete);
    let n = 0;
    const errors = writeBatch('delete', cmd.deletes || [], cmd.ordered, (s) => {
      const found = select(coll, s.q, { limit: num(s.limit) === 1 ? 1 : 0 }, db);
      if (found.length) { coll.removeAt(found); n += found.length; }
    });
    return { n, ...errors, ok: 1 };
  },

  findAndModify(cmd, db) {
    const coll = getCollection(db, cmd.findAndModify, true);
    let value = null, lastErrorObject;
    if (cmd.remove) {
      const [i] = select(coll, cmd.query, { sort: cmd.sort, limit: 1 }, db);
      if (i !== undefined) { value = coll.docs[i]; coll.removeAt([i]); }
      lastErrorObject = { n: i === undefined ? 0 : 1 };
    } else {
      const r = applyUpdate(coll, cmd.query || {}, cmd.update, { upsert: cmd.upsert, arrayFilters: cmd.arrayFilters, sort: cmd.sort }, db);
      value = (cmd.new ? r.after : r.before) || null;
      lastErrorObject = { n: r.n, updatedExisting: !!r.before, ...(r.upsertedId !== undefined ? { upserted: r.upsertedId } : {}) };
    }
    return { lastErrorObject, value: project(value, cmd.fields, db), ok: 1 };
  },

  listCollections(cmd, db) {
    const names = [...(databases.get(db)?.keys() || [])];
    let infos = names.map((name) => ({ name, type: 'collection', options: {}, info: { readOnly: false }, idIndex: { v: 2, key: { _id: 1 }, name: '_id_' } }));
    if (cmd.filter && Object.keys(cmd.filter).length) infos = runPipeline(infos, [{ $match: cmd.filter }], db);
    if (cmd.nameOnly) infos = infos.map(({ name, type }) => ({ name, type }));
    return cursorReply(`${db}.$cmd.listCollections`, infos, num(cmd.cursor?.batchSize));
  },

  listDatabases: () => ({
    databases: [...databases.keys()].map((name) => ({ name, sizeOnDisk: 0, empty: false })), totalSize: 0, ok: 1,
  }),

  create(cmd, db) {
    if (getCollection(db, cmd.create)) throw new CommandError(48, 'NamespaceExists', `Collection ${db}.${cmd.create} already exists.`);
    getCollection(db, cmd.create, true);
    return { ok: 1 };
  },

  drop(cmd, db) {
    const coll = getCollection(db, cmd.drop);
    if (!coll) throw new CommandError(26, 'NamespaceNotFound', 'ns not found');
    databases.get(db).delete(cmd.drop);
    return { nIndexesWas: coll.indexes.length, ns: coll.ns, ok: 1 };
  },

  dropDatabase(cmd, db) { databases.delete(db); return { dropped: db, ok: 1 }; },

  createIndexes(cmd, db) {
    const created = !getCollection(db, cmd.createIndexes);
    const coll = getCollection(db, cmd.createIndexes, true);
    const before = coll.indexes.length;
    for (const spec of cmd.indexes || []) {
      if (!coll.indexes.some((x) => x.name === spec.name)) coll.indexes.push({ v: 2, ...spec });
    }
    return { createdCollectionAutomatically: created, numIndexesBefore: before, numIndexesAfter: coll.indexes.length, ok: 1 };
  },

  listIndexes(cmd, db) {
    const coll = getCollection(db, cmd.listIndexes);
    if (!coll) throw new CommandError(26, 'NamespaceNotFound', `ns does not exist: ${db}.${cmd.listIndexes}`);
    return cursorReply(`${db}.${cmd.listIndexes}`, coll.indexes, num(cmd.cursor?.batchSize));
  },

  dropIndexes(cmd, db) {
    const coll = getCollection(db, cmd.dropIndexes);
    if (!coll) throw new CommandError(26, 'NamespaceNotFound', 'ns not found');
    const before = coll.indexes.length;
    const names = [].concat(cmd.index);
    coll.indexes = coll.indexes.filter((x) => x.name === '_id_' || !(names.includes('*') || names.includes(x.name)));
    return { nIndexesWas: before, ok: 1 };
  },
};

// Runs one command document; errors become {ok: 0} replies and are logged.
function runCommand(cmd, conn) {
  const name = Object.keys(cmd)[0];
  const db = cmd.$db || 'admin';
  if (process.env.MONGO_STUB_TRACE) console.error(`[mongo] ${db} ${EJSON.stringify(cmd)}`);
  const handler = Object.prototype.hasOwnProperty.call(commands, name) ? commands[name] : null;
  if (!handler) {
    console.error(`[mongo] unknown command: ${name}`);
    return { ok: 0, errmsg: `no such command: '${name}'`, code: 59, codeName: 'CommandNotFound' };
  }
  try {
    return handler(cmd, db, conn);
  } catch (e) {
    if (!(e instanceof CommandError)) console.error(`[mongo] ${name}: ${e.message}`);
    return { ok: 0, errmsg: e.message, code: e.code || 1, codeName: e.codeName || 'InternalError' };
  }
}

// Loads seed documents (Extended JSON already parsed) into db.collection.
function seed(db, name, docs) {
  const coll = getCollection(db, name, true);
  for (const doc of docs) {
    try { coll.insert(doc); } catch (e) { console.error(`[mongo] seed ${name}: ${e.message}`); }
  }
  return coll.docs.length;
}

module.exports = { runCommand, seed };
