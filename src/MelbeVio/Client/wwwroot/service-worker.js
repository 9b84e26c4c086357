// Push notifications only: no caching, every request goes to the network.

self.addEventListener('install', () => self.skipWaiting());
self.addEventListener('activate', event => event.waitUntil(self.clients.claim()));

const windowClients = () => self.clients.matchAll({ type: 'window', includeUncontrolled: true });

self.addEventListener('push', event => {
    // The payload is JSON ({ title, body, url }) or plain text used as the body.
    let data = {};
    if (event.data) {
        try {
            data = event.data.json();
        } catch {
            data = { body: event.data.text() };
        }
    }
    const title = data.title || 'MelbeVio';

    event.waitUntil((async () => {
        await self.registration.showNotification(title, {
            body: data.body || '',
            icon: 'images/tenants/melbevio.png',
            data: { url: data.url || '' }
        });
        // One page counts the push (the count lives in the origin's shared localStorage, so
        // telling every open tab would count it once per tab).
        const clients = await windowClients();
        const client = clients.find(c => c.focused) || clients[0];
        if (client) client.postMessage({ type: 'push', title, body: data.body || '' });
    })());
});

self.addEventListener('notificationclick', event => {
    event.notification.close();
    const url = new URL(event.notification.data?.url || '', self.registration.scope).href;

    event.waitUntil((async () => {
        const clients = await windowClients();
        const client = clients.find(c => c.url.startsWith(self.registration.scope));
        if (client) {
            await client.focus();
        } else {
            await self.clients.openWindow(url);
        }
    })());
});
