// Stands in for the scripts of the Vibration, Geolocation and Leaflet wrapper packages (Leaflet itself: leaflet/leaflet.js).
(function () {
    window.stubVibration = {
        vibrate: function (duration) {
            return typeof navigator.vibrate === 'function' && navigator.vibrate(duration) === true;
        }
    };

    window.stubGeolocation = {
        watchPosition: function (component, successMethod, errorMethod, options) {
            var opts = {};
            for (var key in options || {}) {
                if (options[key] !== null) opts[key] = options[key];
            }
            return navigator.geolocation.watchPosition(function (position) {
                var c = position.coords;
                component.invokeMethodAsync(successMethod, {
                    coords: {
                        latitude: c.latitude, longitude: c.longitude, accuracy: c.accuracy, altitude: c.altitude,
                        altitudeAccuracy: c.altitudeAccuracy, heading: c.heading, speed: c.speed
                    },
                    timestamp: Math.round(position.timestamp)
                });
            }, function (error) {
                if (errorMethod) component.invokeMethodAsync(errorMethod, { code: error.code, message: error.message });
            }, opts);
        },
        clearWatch: function (id) {
            navigator.geolocation.clearWatch(id);
        }
    };

    var maps = {};

    // Built on first use, so this file does not depend on being loaded after leaflet.js.
    function newFullScreenControl() {
        return new (L.Control.extend({
            options: { position: 'topleft' },
            onAdd: function (map) {
                var bar = L.DomUtil.create('div', 'leaflet-bar leaflet-control');
                var link = L.DomUtil.create('a', '', bar);
                link.href = '#';
                link.title = 'Full screen';
                link.setAttribute('role', 'button');
                link.innerHTML = '<svg viewBox="0 0 16 16" width="14" height="14"><path d="M1 6V1h5M10 1h5v5M15 10v5h-5M6 15H1v-5" fill="none" stroke="currentColor" stroke-width="2"/></svg>';
                L.DomEvent.on(link, 'click', function (e) {
                    L.DomEvent.preventDefault(e);
                    L.DomEvent.stopPropagation(e);
                    if (document.fullscreenElement) document.exitFullscreen();
                    else map.getContainer().requestFullscreen();
                });
                return bar;
            }
        }))();
    }

    function toPoint(p) {
        return p ? [p.x, p.y] : undefined;
    }

    window.stubLeaflet = {
        create: function (id, zoom, fullScreenControl) {
            var map = L.map(id, { center: [0, 0], zoom: zoom });
            map.markers = {};
            if (fullScreenControl) {
                map.addControl(newFullScreenControl());
                map.onFullScreen = function () { map.invalidateSize(); };
                document.addEventListener('fullscreenchange', map.onFullScreen);
            }
            maps[id] = map;
        },
        remove: function (id) {
            var map = maps[id];
            if (!map) return;
            if (map.onFullScreen) document.removeEventListener('fullscreenchange', map.onFullScreen);
            map.remove();
            delete maps[id];
        },
        addMarker: function (id, marker) {
            var options = {};
            if (marker.icon) {
                options.icon = L.icon({
                    iconUrl: marker.icon.url,
                    iconSize: marker.icon.size ? [marker.icon.size.width, marker.icon.size.height] : undefined,
                    iconAnchor: toPoint(marker.icon.anchor),
                    tooltipAnchor: toPoint(marker.icon.tooltipAnchor)
                });
            }
            var layer = L.marker([marker.position.lat, marker.position.lng], options);
            if (marker.tooltip) {
                layer.bindTooltip(marker.tooltip.content, {
                    direction: marker.tooltip.direction || 'auto',
                    permanent: marker.tooltip.isPermanent
                });
            }
            maps[id].markers[marker.id] = layer.addTo(maps[id]);
        },
        updateShape: function (id, marker) {
            maps[id].markers[marker.id].setLatLng([marker.position.lat, marker.position.lng]);
        },
        panTo: function (id, lat, lng) {
            maps[id].panTo([lat, lng]);
        }
    };
})();
