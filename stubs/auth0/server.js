// Stand-in for the Auth0 sign-in service (OAuth token issuer + JWKS + the users part of the
// Management API v2), for local runs and tests where Auth0 cannot be reached.
// Everything is kept in memory; the RS256 signing key is made fresh at each start.
//   GET  /.well-known/openid-configuration, /.well-known/jwks.json, /health
//   POST /oauth/token  (client_credentials | password), form-urlencoded or JSON
//   POST /api/v2/users, GET|PATCH|DELETE /api/v2/users/{id}  (bearer token with aud <issuer>api/v2/)
// Env: AUTH0_PORT (8081), AUTH0_CLIENT_ID (local-client), AUTH0_CLIENT_SECRET (local-secret).
'use strict';
const http = require('http');
const crypto = require('crypto');

const PORT = Number(process.env.AUTH0_PORT || 8081);
const HOST = '127.0.0.1';
const ISSUER = `http://${HOST}:${PORT}/`;
const MGMT_AUDIENCE = `${ISSUER}api/v2/`;
const CLIENT_ID = process.env.AUTH0_CLIENT_ID || 'local-client';
const CLIENT_SECRET = process.env.AUTH0_CLIENT_SECRET || 'local-secret';
const DEFAULT_AUDIENCE = 'ixvato-api';
const LIFETIME = 86400;

const users = new Map(); // user_id -> { ...public fields, password }

function send(res, status, body) {
  const text = body === undefined ? '' : JSON.stringify(body);
  res.writeHead(status, { 'Content-Type': 'application/json; charset=utf-8', 'Cache-Control': 'no-store' });
  res.end(text);
}
const apiError = (res, status, error, message) => send(res, status, { statusCode: status, error, message });

function readBody(req) {
  return new Promise((resolve, reject) => {
    const chunks = [];
    req.on('data', (c) => chunks.push(c));
    req.on('error', reject);
    req.on('end', () => {
      const text = Buffer.concat(chunks).toString('utf8');
      if (!text.trim()) return resolve({});
      const type = req.headers['content-type'] || '';
      if (type.includes('application/x-www-form-urlencoded')) return resolve(Object.fromEntries(new URLSearchParams(text)));
      try { resolve(JSON.parse(text)); } catch { resolve(Object.fromEntries(new URLSearchParams(text))); }
    });
  });
}

const publicUser = ({ password, ...rest }) => rest;
const findByEmail = (email) => [...users.values()].find((u) => u.email === String(email).toLowerCase());

async function main() {
  const jose = await import('jose');
  const { publicKey, privateKey } = await jose.generateKeyPair('RS256', { extractable: true });
  const kid = crypto.randomBytes(8).toString('hex');
  const jwk = { ...(await jose.exportJWK(publicKey)), kid, alg: 'RS256', use: 'sig' };

  const issue = (claims, sub, aud) => new jose.SignJWT(claims)
    .setProtectedHeader({ alg: 'RS256', kid, typ: 'JWT' })
    .setIssuer(ISSUER).setSubject(sub).setAudience(aud)
    .setIssuedAt().setExpirationTime(`${LIFETIME}s`)
    .sign(privateKey);

  async function token(req, res) {
    const b = await readBody(req);
    const audience = b.audience || DEFAULT_AUDIENCE;
    const scope = b.scope || '';
    let sub; const extra = {};
    if (b.grant_type === 'client_credentials') {
      if (b.client_id !== CLIENT_ID || b.client_secret !== CLIENT_SECRET) {
        return send(res, 401, { error: 'access_denied', error_description: 'Unauthorized' });
      }
      sub = `${b.client_id}@clients`;
      extra.azp = b.client_id; extra.gty = 'client-credentials';
    } else if (b.grant_type === 'password') {
      const user = b.username && findByEmail(b.username);
      if (!user || user.password !== b.password) {
        return send(res, 403, { error: 'invalid_grant', error_description: 'Wrong email or password.' });
      }
      sub = user.user_id; extra.email = user.email; extra.gty = 'password';
      if (b.client_id) extra.azp = b.client_id;
    } else {
      return send(res, 400, { error: 'unsupported_grant_type', error_description: `Unsupported grant type: ${b.grant_type}` });
    }
    if (scope) extra.scope = scope;
    const access_token = await issue(extra, sub, audience);
    send(res, 200, { access_token, token_type: 'Bearer', expires_in: LIFETIME, scope });
  }

  async function management(req, res, id) {
    const m = /^Bearer\s+(.+)$/i.exec(req.headers.authorization || '');
    try {
      if (!m) throw new Error('Missing bearer token');
      await jose.jwtVerify(m[1], publicKey, { issuer: ISSUER, audience: MGMT_AUDIENCE });
    } catch (e) {
      return apiError(res, 401, 'Unauthorized', `Invalid token: ${e.message}`);
    }
    const now = new Date().toISOString();
    if (!id && req.method === 'POST') {
      const b = await readBody(req);
      if (!b.email || !b.password) return apiError(res, 400, 'Bad Request', 'Payload validation error: email and password are required.');
      if (findByEmail(b.email)) return apiError(res, 409, 'Conflict', 'The user already exists.');
      const user = {
        user_id: `auth0|${crypto.randomBytes(12).toString('hex')}`,
        email: String(b.email).toLowerCase(), email_verified: false,
        connection: b.connection || 'Username-Password-Authentication',
        app_metadata: b.app_metadata || {}, user_metadata: b.user_metadata || {},
        created_at: now, updated_at: now, password: b.password,
      };
      users.set(user.user_id, user);
      return send(res, 201, publicUser(user));
    }
    const user = id && users.get(id);
    if (!id || !['GET', 'PATCH', 'DELETE'].includes(req.method)) return apiError(res, 404, 'Not Found', 'Not found');
    if (!user) return apiError(res, 404, 'Not Found', 'The user does not exist.');
    if (req.method === 'GET') return send(res, 200, publicUser(user));
    if (req.method === 'DELETE') { users.delete(id); res.writeHead(204); return res.end(); }
    const b = await readBody(req);
    if (b.email) {
      const other = findByEmail(b.email);
      if (other && other !== user) return apiError(res, 409, 'Conflict', 'The specified new email already exists');
      user.email = String(b.email).toLowerCase();
    }
    if (b.password) user.password = b.password;
    if (b.app_metadata) user.app_metadata = { ...user.app_metadata, ...b.app_metadata };
    if (b.user_metadata) user.user_metadata = { ...user.user_metadata, ...b.user_metadata };
    if (typeof b.email_verified === 'boolean') user.email_verified = b.email_verified;
    user.updated_at = now;
    return send(res, 200, publicUser(user));
  }

  const server = http.createServer(async (req, res) => {
    const path = new URL(req.url, ISSUER).pathname.replace(/\/+$/, '') || '/';
    try {
      if (req.method === 'GET' && path === '/health') return send(res, 200, { status: 'ok' });
      if (req.method === 'GET' && path === '/.well-known/openid-configuration') {
        return send(res, 200, {
          issuer: ISSUER,
          jwks_uri: `${ISSUER}.well-known/jwks.json`,
          token_endpoint: `${ISSUER}oauth/token`,
          authorization_endpoint: `${ISSUER}authorize`,
          response_types_supported: ['code', 'token', 'id_token'],
          subject_types_supported: ['public'],
          id_token_signing_alg_values_supported: ['RS256'],
          grant_types_supported: ['client_credentials', 'password'],
          token_endpoint_auth_methods_supported: ['client_secret_post'],
          scopes_supported: ['openid', 'profile', 'email', 'offline_access'],
          claims_supported: ['sub', 'iss', 'aud', 'exp', 'iat', 'email', 'scope'],
        });
      }
      if (req.method === 'GET' && path === '/.well-known/jwks.json') return send(res, 200, { keys: [jwk] });
      if (req.method === 'POST' && path === '/oauth/token') return await token(req, res);
      const um = /^\/api\/v2\/users(?:\/([^/]+))?$/.exec(path);
      if (um) return await management(req, res, um[1] && decodeURIComponent(um[1]));
      return send(res, 404, { error: 'not_found', error_description: `${req.method} ${path}` });
    } catch (e) {
      console.error(e);
      if (!res.headersSent) send(res, 500, { error: 'server_error', error_description: e.message });
    }
  });
  server.listen(PORT, HOST, () => console.log(`auth0 stand-in listening on ${ISSUER} (client_id ${CLIENT_ID})`));
  const stop = () => server.close(() => process.exit(0));
  process.on('SIGTERM', stop);
  process.on('SIGINT', stop);
}

main().catch((e) => { console.error(e); process.exit(1); });
