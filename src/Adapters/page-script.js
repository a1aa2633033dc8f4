// Installed by Quick Actions in the game's web page: lets the recommend row grow to hold all its
// cells and scrolls it sideways with the mouse wheel. window.__slquickactions tells the probe it is in.
(function () {
  window.__slquickactions = true;
  var style = document.createElement('style');
  style.textContent =
    '.recommend { overflow-x: auto; overflow-y: hidden; scrollbar-width: none; }' +
    '.recommend-row { flex-wrap: nowrap; width: max-content; }';
  document.head.appendChild(style);
  // On the document, so a row the page renders anew still scrolls; not passive, so the page
  // itself does not scroll too.
  document.addEventListener('wheel', function (event) {
    var row = event.target.closest && event.target.closest('.recommend');
    if (!row || !event.deltaY) return;
    row.scrollLeft += event.deltaY;
    event.preventDefault();
  }, { passive: false });
})();
