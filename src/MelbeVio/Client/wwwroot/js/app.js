// Functions the C# code calls through IJSRuntime.

const pushSupported = () => 'serviceWorker' in navigator && 'PushManager' in window;

// The service worker shows push notifications and tells this page about them.
const swRegistration = pushSupported()
    ? navigator.serviceWorker.register('service-worker.js')
    : Promise.reject(new Error('Service workers are not supported.'));
swRegistration.catch(e => console.warn('Service worker not registered:', e.message));

// Bootstrap leaves backdrops (and the body's scroll lock) behind when a page with an open modal or
// offcanvas is left; this runs on every navigation.
window.removeBackdrop = () => {
    document.querySelectorAll('.modal-backdrop, .offcanvas-backdrop').forEach(e => e.remove());
    document.body.classList.remove('modal-open');
    document.body.style.removeProperty('overflow');
    document.body.style.removeProperty('padding-right');
};

const byId = id => document.getElementById(id);

window.modalShow = id => { const e = byId(id); if (e) bootstrap.Modal.getOrCreateInstance(e).show(); };
window.modalHide = id => { const e = byId(id); if (e) bootstrap.Modal.getOrCreateInstance(e).hide(); };

window.actionSheetShow = id => { const e = byId(id); if (e) bootstrap.Offcanvas.getOrCreateInstance(e).show(); };
window.actionSheetHide = id => { const e = byId(id); if (e) bootstrap.Offcanvas.getOrCreateInstance(e).hide(); };

window.closeSideMenu = () => {
    const e = byId('sidebarPanel');
    if (e) bootstrap.Offcanvas.getInstance(e)?.hide();
};

window.toggleDarkMode = on => {
    document.body.classList.toggle('dark-mode', !!on);
    document.documentElement.setAttribute('data-bs-theme', on ? 'dark' : 'light');
};

window.getScrollPosition = () => window.scrollY;
window.setScrollPosition = y => window.scrollTo({ top: y, behavior: 'instant' });

// The helper from the ASP.NET Core docs ("download files from ASP.NET Core Blazor").
window.downloadFileFromStream = async (fileName, contentStreamReference) => {
    const arrayBuffer = await contentStreamReference.arrayBuffer();
    const blob = new Blob([arrayBuffer]);
    const url = URL.createObjectURL(blob);
    const anchorElement = document.createElement('a');
    anchorElement.href = url;
    anchorElement.download = fileName ?? '';
    anchorElement.click();
    anchorElement.remove();
    URL.revokeObjectURL(url);
};

// BottomMenu hands in its reference; each push the service worker reports raises its count.
window.bottomMenu = {
    ref: null,
    init(dotNetRef) { this.ref = dotNetRef; }
};
if (pushSupported()) {
    navigator.serviceWorker.addEventListener('message', event => {
        if (event.data?.type === 'push' && window.bottomMenu.ref) {
            window.bottomMenu.ref.invokeMethodAsync('MelbeVio.Client').catch(e => console.warn(e));
        }
    });
}

const base64UrlToBytes = text => {
    const base64 = (text + '='.repeat((4 - text.length % 4) % 4)).replace(/-/g, '+').replace(/_/g, '/');
    return Uint8Array.from(atob(base64), c => c.charCodeAt(0));
};

window.webPushBlazor = {
    hasPushSupport: () => pushSupported(),

    hasPushEnabled: async () => {
        if (!pushSupported() || Notification.permission !== 'granted') return false;
        try {
            const registration = await swRegistration;
            return (await registration.pushManager.getSubscription()) !== null;
        } catch {
            return false;
        }
    },

    // Returns the current subscription, subscribing first (after asking for permission) when there
    // is none; null when the user refuses. The shape matches MelbeVio.Shared.PushSubscription.
    requestSubscription: async () => {
        const registration = await swRegistration;
        let subscription = await registration.pushManager.getSubscription();
        if (!subscription) {
            if (await Notification.requestPermission() !== 'granted') return null;
            const response = await fetch('/api/pushsubscription/vapidpublickey');
            if (!response.ok) throw new Error('VAPID public key: HTTP ' + response.status);
            const key = (await response.text()).trim();
            subscription = await registration.pushManager.subscribe({
                userVisibleOnly: true,
                applicationServerKey: base64UrlToBytes(key)
            });
        }
        const json = subscription.toJSON();
        return { url: json.endpoint, p256dh: json.keys.p256dh, auth: json.keys.auth };
    },

    setBadgeNumber: count => navigator.setAppBadge?.(count),

    disablePermission: async () => {
        const subscription = await (await swRegistration).pushManager.getSubscription();
        if (subscription) await subscription.unsubscribe();
    },

    clearNotifications: async () => {
        const registration = await swRegistration;
        (await registration.getNotifications()).forEach(n => n.close());
        navigator.clearAppBadge?.();
    }
};
