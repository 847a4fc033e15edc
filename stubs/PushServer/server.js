// Stand-in for the shop push server that the till's AppSocket (Selvania.Catering/src/Utils/AppSocket.cs) connects to
// through Socket.IO (config `socketIP`, e.g. http://127.0.0.1:3000). It replaces the cloud push
// service, which is not part of this repository. Socket.IO 2.x speaks the protocol of the till's
// client library (SocketIoClientDotNet 1.0.5).
//
// What it does:
// - greets each till that connects with `common_alluser` {id}, again every GREET_INTERVAL_MS until it
//   registers (the till attaches its handler only after it has seen the connection); the till answers
//   `reg_shop_event<id>` {user_id}, and from then on belongs to that shop (user_id);
// - relays what a till emits to the other tills of its shop: `common_by_shop_refresh_desk_server`
//   (a till changed its tables) reaches them as `lanralor_refresh_desk_Switch`, any other event under
//   its own name;
// - pushes an event on request: POST /push with JSON {"event": "...", "data": {...}, "user_id": ...}
//   sends `event` with `data` to the tills of that shop, or to every registered till when user_id is
//   left out. Answers {"succeed":true,"delivered":<number of tills>}.
//
// Usage: node server.js [port]   (or PORT=...; default 3000). Listens on 127.0.0.1 only (HOST to change).

'use strict';

const http = require('http');
const socketIo = require('socket.io');

// Events a till emits that reach the other tills under another name.
const RELAY_NAMES = {
    common_by_shop_refresh_desk_server: 'lanralor_refresh_desk_Switch'
};

const REGISTER_PREFIX = 'reg_shop_event';

const GREET_INTERVAL_MS = 200;

function createServer() {
    const server = http.createServer(handleRequest);
    const io = socketIo(server, { serveClient: false });
    let nextId = 0;

    io.on('connection', (socket) => {
        const id = String(++nextId);
        socket.userId = null;

        // The till answers the greeting with reg_shop_event<id>, naming its shop.
        socket.on(REGISTER_PREFIX + id, (payload) => {
            const userId = payload && payload.user_id;
            // A till answers every greeting it gets; a repeated answer for the same shop changes nothing.
            if (userId === undefined || userId === null || userId === '' || socket.userId === String(userId)) {
                return;
            }
            if (socket.userId !== null) {
                socket.leave(room(socket.userId));
            }
            socket.userId = String(userId);
            socket.join(room(socket.userId));
            log('till ' + id + ' registered for shop ' + socket.userId);
        });

        // Everything else a till emits goes to the other tills of its shop.
        socket.use((packet, next) => {
            const event = packet[0];
            if (typeof event === 'string' && !event.startsWith(REGISTER_PREFIX)) {
                relay(socket, event, packet[1]);
            }
            next();
        });

        const greet = () => socket.emit('common_alluser', { id: id });
        greet();
        const greeter = setInterval(() => (socket.userId === null ? greet() : clearInterval(greeter)), GREET_INTERVAL_MS);
        log('till ' + id + ' connected');
        socket.on('disconnect', () => {
            clearInterval(greeter);
            log('till ' + id + ' disconnected');
        });
    });

    function relay(socket, event, payload) {
        // The till sends its own user_id with every event; for a till that has not registered yet
        // that user_id names the shop.
        const userId = socket.userId !== null ? socket.userId
            : (payload && payload.user_id !== undefined && payload.user_id !== null ? String(payload.user_id) : null);
        if (userId === null) {
            return;
        }
        const name = RELAY_NAMES[event] || event;
        socket.to(room(userId)).emit(name, payload === undefined ? {} : payload);
        log('relayed ' + event + ' as ' + name + ' to shop ' + userId);
    }

    function handleRequest(req, res) {
        if (req.method === 'POST' && req.url.split('?')[0] === '/push') {
            readJson(req, (err, body) => {
                if (err || !body || typeof body.event !== 'string' || body.event === '') {
                    return answer(res, 400, { succeed: false, errmsg: 'expected JSON {"event": "...", "data": {...}, "user_id": ...}' });
                }
                // The till ignores an event without data, so an absent data becomes {}.
                const data = body.data === undefined || body.data === null ? {} : body.data;
                let delivered;
                if (body.user_id === undefined || body.user_id === null || body.user_id === '') {
                    delivered = 0;
                    for (const socket of Object.values(io.sockets.sockets)) {
                        if (socket.userId !== null) {
                            socket.emit(body.event, data);
                            delivered++;
                        }
                    }
                } else {
                    const target = room(String(body.user_id));
                    const members = io.sockets.adapter.rooms[target];
                    delivered = members ? members.length : 0;
                    io.to(target).emit(body.event, data);
                }
                log('pushed ' + body.event + ' to ' + delivered + ' till(s)');
                answer(res, 200, { succeed: true, delivered: delivered });
            });
            return;
        }
        answer(res, 404, { succeed: false, errmsg: 'not found' });
    }

    return { server: server, io: io };
}

function room(userId) {
    return 'shop:' + userId;
}

function readJson(req, callback) {
    const chunks = [];
    let size = 0;
    req.on('data', (chunk) => {
        size += chunk.length;
        if (size > 1024 * 1024) {
            req.destroy();
            return;
        }
        chunks.push(chunk);
    });
    req.on('end', () => {
        try {
            callback(null, JSON.parse(Buffer.concat(chunks).toString('utf8') || 'null'));
        } catch (e) {
            callback(e);
        }
    });
}

function answer(res, status, body) {
    const text = JSON.stringify(body);
    res.writeHead(status, { 'Content-Type': 'application/json; charset=utf-8', 'Content-Length': Buffer.byteLength(text) });
    res.end(text);
}

function log(message) {
    if (!process.env.PUSH_SERVER_QUIET) {
        console.log(new Date().toISOString() + ' ' + message);
    }
}

if (require.main === module) {
    const port = parseInt(process.argv[2] || process.env.PORT || '3000', 10);
    const host = process.env.HOST || '127.0.0.1';
    const { server } = createServer();
    server.listen(port, host, () => log('push server listening on http://' + host + ':' + server.address().port));
}

module.exports = { createServer: createServer };
