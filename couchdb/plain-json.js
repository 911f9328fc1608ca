// Preloaded into pouchdb-server: CouchDB reads a document body as JSON whatever its Content-Type,
// and SelvaTro sends its documents as text/plain; pouchdb-server parses application/json only.
const http = require('http');
const emit = http.Server.prototype.emit;
http.Server.prototype.emit = function (event, req, ...rest) {
  if (event === 'request' && /^text\/plain/.test(req.headers['content-type'] || '')) {
    req.headers['content-type'] = 'application/json';
  }
  return emit.call(this, event, req, ...rest);
};
