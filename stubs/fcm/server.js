// Stand-in for Firebase Cloud Messaging's legacy HTTP send API (POST https://fcm.googleapis.com/fcm/send),
// for local runs and tests where Firebase cannot be reached. It answers as FCM does: a JSON body with
// `to` (one device token) or `registration_ids` (several) and an `Authorization: key=<server key>`
// header gives 200 with multicast_id, success and failure counts and one result per token (a message
// id, or MissingRegistration for an empty token); no key gives 401, a body that is not JSON gives 400.
// Every accepted request is kept in memory so that a run can check what was pushed:
//   POST   /fcm/send        the legacy send
//   GET    /fcm/messages    what was received, oldest first (?to=TOKEN keeps those sent to TOKEN)
//   DELETE /fcm/messages    forgets them
// Env: FCM_PORT (8082).
'use strict';
const http = require('http');

const PORT = Number(process.env.FCM_PORT || 8082);
const HOST = '127.0.0.1';

const received = []; // { receivedAt, authorization, sender, body }
let nextId = 1;

function send(res, status, body, type = 'application/json; charset=UTF-8') {
  res.writeHead(status, { 'Content-Type': type });
  res.end(typeof body === 'string' ? body : JSON.stringify(body));
}

function readText(req) {
  return new Promise((resolve, reject) => {
    const chunks = [];
    req.on('data', (c) => chunks.push(c));
    req.on('error', reject);
    req.on('end', () => resolve(Buffer.concat(chunks).toString('utf8')));
  });
}

async function fcmSend(req, res) {
  const authorization = req.headers.authorization || '';
  if (!/^key=\S+/.test(authorization)) {
    return send(res, 401, '<HTML><HEAD><TITLE>Unauthorized</TITLE></HEAD><BODY><H1>Unauthorized</H1><H2>Error 401</H2></BODY></HTML>', 'text/html; charset=UTF-8');
  }
  const text = await readText(req);
  let message;
  try { message = JSON.parse(text); } catch (e) { return send(res, 400, `JSON_PARSING_ERROR: ${e.message}`, 'text/plain; charset=UTF-8'); }
  if (message === null || typeof message !== 'object' || Array.isArray(message)) {
    return send(res, 400, 'JSON_PARSING_ERROR: the message is not a JSON object', 'text/plain; charset=UTF-8');
  }

  const tokens = Array.isArray(message.registration_ids) ? message.registration_ids : [message.to];
  const results = tokens.map((token) => (typeof token === 'string' && token.trim() !== ''
    ? { message_id: `0:${Date.now()}%${(nextId++).toString(16).padStart(16, '0')}` }
    : { error: 'MissingRegistration' }));
  const success = results.filter((r) => r.message_id).length;

  received.push({ receivedAt: new Date().toISOString(), authorization, sender: req.headers.sender || null, body: message });
  console.log(`push to ${tokens.join(', ')}: ${success} sent`);
  return send(res, 200, {
    multicast_id: Date.now() * 1000 + (nextId % 1000),
    success,
    failure: results.length - success,
    canonical_ids: 0,
    results,
  });
}

const server = http.createServer(async (req, res) => {
  try {
    const url = new URL(req.url, `http://${HOST}:${PORT}`);
    if (req.method === 'POST' && url.pathname === '/fcm/send') return await fcmSend(req, res);
    if (url.pathname === '/fcm/messages') {
      if (req.method === 'GET') {
        const to = url.searchParams.get('to');
        return send(res, 200, to == null ? received : received.filter((m) => m.body.to === to
          || (Array.isArray(m.body.registration_ids) && m.body.registration_ids.includes(to))));
      }
      if (req.method === 'DELETE') { received.length = 0; return send(res, 200, { deleted: true }); }
    }
    return send(res, 404, { error: 'not_found', message: `${req.method} ${url.pathname}` });
  } catch (e) {
    console.error(e);
    if (!res.headersSent) send(res, 500, { error: 'server_error', message: e.message });
  }
});

server.listen(PORT, HOST, () => console.log(`fcm stand-in listening on http://${HOST}:${PORT}/fcm/send`));
const stop = () => server.close(() => process.exit(0));
process.on('SIGTERM', stop);
process.on('SIGINT', stop);
