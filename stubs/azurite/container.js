// Part of the Azure Blob storage stand-in (npm azurite): creates the blob container the API uses,
// as it would already exist in a real storage account. The API only sets its permissions.
// Usage: node azurite/container.js NAME   (account devstoreaccount1 on 127.0.0.1:10000)
const crypto = require('crypto');
const http = require('http');

const account = 'devstoreaccount1';
// Azurite's published development key, the same for every install.
const key = 'Eby8vdM02xNOcqFlqUwJPLlmEtlCDXJ1OUzFT50uSRZ6IFsuFq2UVErCz4I6tq/K1SZFPTOtr/KBHBeksoGMGw==';
const container = process.argv[2] || 'ixvato';
const date = new Date().toUTCString();
const version = '2021-08-06';
const toSign = ['PUT', '', '', '', '', '', '', '', '', '', '', '',
  `x-ms-date:${date}\nx-ms-version:${version}`,
  `/${account}/${account}/${container}\nrestype:container`].join('\n');
const signature = crypto.createHmac('sha256', Buffer.from(key, 'base64')).update(toSign, 'utf8').digest('base64');

const req = http.request({
  host: '127.0.0.1', port: 10000, method: 'PUT', path: `/${account}/${container}?restype=container`,
  headers: { 'x-ms-date': date, 'x-ms-version': version, Authorization: `SharedKey ${account}:${signature}`, 'Content-Length': 0 },
}, (res) => {
  // 201 created, 409 already there: both leave the container in place.
  if (res.statusCode !== 201 && res.statusCode !== 409) { console.error(`container ${container}: HTTP ${res.statusCode}`); process.exitCode = 1; }
  res.resume();
});
req.on('error', (e) => { console.error(e.message); process.exitCode = 1; });
req.end();
