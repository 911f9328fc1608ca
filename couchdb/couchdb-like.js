// Preloaded into pouchdb-server, where it differs from CouchDB in what SelvaTro relies on:
// - CouchDB reads a document body as JSON whatever its Content-Type; SelvaTro sends text/plain.
// - On PUT /db/docid, CouchDB stores the document under the URL's id, whatever _id the body holds.
const http = require('http');
const emit = http.Server.prototype.emit;
http.Server.prototype.emit = function (event, req, ...rest) {
  if (event === 'request' && /^text\/plain/.test(req.headers['content-type'] || '')) {
    req.headers['content-type'] = 'application/json';
  }
  return emit.call(this, event, req, ...rest);
};

const utils = require(require.resolve('express-pouchdb/lib/utils', { paths: [__dirname + '/node_modules'] }));
const jsonParser = utils.jsonParser;
utils.jsonParser = function (req, res, next) {
  jsonParser(req, res, function () {
    if (req.method === 'PUT' && req.params && req.params.id && req.body && typeof req.body === 'object') {
      req.body._id = req.params.id;
    }
    next.apply(this, arguments);
  });
};
