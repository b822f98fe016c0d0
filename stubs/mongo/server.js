// Stand-in for a MongoDB server: speaks the wire protocol (OP_QUERY handshake, OP_MSG) to the C#
// driver and keeps databases in memory, evaluating queries with mingo.
// Usage: node stubs/mongo/server.js [--port 27017] [--seed DIR --db NAME]
//   --seed loads every DIR/<Collection>.json (an array in MongoDB Extended JSON) into db NAME.
//   MONGO_STUB_TRACE=1 prints every command to stderr (for debugging).
const net = require('net');
const fs = require('fs');
const path = require('path');
const { BSON, EJSON } = require('bson');
const { runCommand, seed } = require('./commands');

const OP_REPLY = 1, OP_QUERY = 2004, OP_MSG = 2013;
const READ = { promoteValues: false, bsonRegExp: true };

function arg(name, fallback) {
  const i = process.argv.indexOf(`--${name}`);
  return i > 0 && i + 1 < process.argv.length ? process.argv[i + 1] : fallback;
}

function loadSeed(dir, db) {
  if (!dir || !fs.existsSync(dir)) return;
  for (const file of fs.readdirSync(dir).filter((f) => f.endsWith('.json')).sort()) {
    try {
      const docs = EJSON.parse(fs.readFileSync(path.join(dir, file), 'utf8'), { relaxed: false });
      const n = seed(db, path.basename(file, '.json'), Array.isArray(docs) ? docs : [docs]);
      console.log(`[mongo] seeded ${db}.${path.basename(file, '.json')}: ${n} documents`);
    } catch (e) {
      console.error(`[mongo] seed file ${file}: ${e.message}`);
    }
  }
}

const readCString = (buf, pos) => {
  const end = buf.indexOf(0, pos);
  return [buf.toString('utf8', pos, end), end + 1];
};

function header(length, requestId, responseTo, opCode) {
  const h = Buffer.alloc(16);
  h.writeInt32LE(length, 0); h.writeInt32LE(requestId, 4); h.writeInt32LE(responseTo, 8); h.writeInt32LE(opCode, 12);
  return h;
}

let nextRequestId = 1;

// OP_MSG: flag bits, then section 0 (the command) and section 1 document sequences.
function handleOpMsg(msg, conn) {
  const flags = msg.readUInt32LE(16);
  const end = msg.length - (flags & 1 ? 4 : 0);
  let pos = 20, body = {};
  const sequences = {};
  while (pos < end) {
    const kind = msg[pos++];
    const size = msg.readInt32LE(pos);
    if (kind === 0) {
      body = BSON.deserialize(msg.subarray(pos, pos + size), READ);
      pos += size;
    } else {
      const sectionEnd = pos + size;
      let id;
      [id, pos] = readCString(msg, pos + 4);
      const docs = (sequences[id] = []);
      while (pos < sectionEnd) {
        const len = msg.readInt32LE(pos);
        docs.push(BSON.deserialize(msg.subarray(pos, pos + len), READ));
        pos += len;
      }
    }
  }
  Object.assign(body, sequences);
  const reply = runCommand(body, conn);
  if (flags & 2) return null; // moreToCome: the client expects no reply
  const doc = BSON.serialize(reply, { ignoreUndefined: true });
  const prefix = Buffer.alloc(5); // flag bits 0, section kind 0
  return [header(16 + 5 + doc.length, nextRequestId++, msg.readInt32LE(4), OP_MSG), prefix, doc];
}

// Legacy OP_QUERY, used by the driver only for the first hello on a connection.
function handleOpQuery(msg, conn) {
  const [ns, pos] = readCString(msg, 20);
  const qstart = pos + 8;
  let query = BSON.deserialize(msg.subarray(qstart, qstart + msg.readInt32LE(qstart)), READ);
  if (query.$query) query = query.$query;
  const reply = ns.endsWith('.$cmd')
    ? runCommand({ ...query, $db: ns.split('.')[0] }, conn)
    : { ok: 0, errmsg: 'OP_QUERY is only supported for commands', code: 352 };
  const doc = BSON.serialize(reply, { ignoreUndefined: true });
  const body = Buffer.alloc(20); // responseFlags 0, cursorId 0, startingFrom 0, numberReturned 1
  body.writeInt32LE(1, 16);
  return [header(16 + 20 + doc.length, nextRequestId++, msg.readInt32LE(4), OP_REPLY), body, doc];
}

let nextConnectionId = 1;

function serve(socket) {
  const conn = { id: nextConnectionId++ };
  let buf = Buffer.alloc(0);
  socket.setNoDelay(true);
  socket.on('error', () => {});
  socket.on('data', (chunk) => {
    buf = buf.length ? Buffer.concat([buf, chunk]) : chunk;
    while (buf.length >= 4 && buf.length >= buf.readInt32LE(0)) {
      const msg = buf.subarray(0, buf.readInt32LE(0));
      buf = buf.subarray(msg.length);
      const opCode = msg.readInt32LE(12);
      let out;
      try {
        if (opCode === OP_MSG) out = handleOpMsg(msg, conn);
        else if (opCode === OP_QUERY) out = handleOpQuery(msg, conn);
        else { console.error(`[mongo] unsupported opCode ${opCode}, closing connection`); socket.destroy(); return; }
      } catch (e) {
        console.error(`[mongo] bad message: ${e.message}`); socket.destroy(); return;
      }
      if (out) socket.write(Buffer.concat(out));
    }
  });
}

const port = Number(arg('port', 27017));
loadSeed(arg('seed'), arg('db', 'test'));
net.createServer(serve).listen(port, '127.0.0.1', () => console.log(`[mongo] stand-in listening on 127.0.0.1:${port}`));
