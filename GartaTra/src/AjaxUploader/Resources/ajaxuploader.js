/*
 * AjaxUploader client script, served by the upload handler at {handlerUrl}/js.
 * AjaxUploader.create(element, options) binds the markup that the controls render;
 * AjaxUploader.getInstance(clientId) returns the uploader of that element.
 */
(function (window, document) {
    'use strict';

    var instances = {};
    var defaultStrings = {
        uploading: 'Uploading {name}... {percent}%',
        cancel: 'Cancel',
        remove: 'Remove',
        waiting: 'waiting',
        fileTooLarge: '{name} is too large ({size}); the limit is {max}.',
        maxFilesReached: 'No more than {max} files can be uploaded.',
        fileTypeNotAllowed: 'Files of type {ext} are not allowed. Allowed: {allowed}.',
        uploadFailed: '{name} was not uploaded: {error}'
    };

    function format(text, values) {
        return String(text).replace(/\{(\w+)\}/g, function (match, key) {
            return values.hasOwnProperty(key) ? values[key] : match;
        });
    }

    function formatSize(bytes) {
        if (bytes >= 1048576) return (bytes / 1048576).toFixed(1) + ' MB';
        if (bytes >= 1024) return (bytes / 1024).toFixed(1) + ' KB';
        return bytes + ' bytes';
    }

    function create(tag, className, text) {
        var node = document.createElement(tag);
        node.className = className;
        if (text) node.appendChild(document.createTextNode(text));
        return node;
    }

    function Uploader(element, options) {
        var self = this, key;
        self.element = element;
        self.options = options;
        self.strings = {};
        for (key in defaultStrings) self.strings[key] = defaultStrings[key];
        for (key in options.strings || {}) self.strings[key] = options.strings[key];
        self.completedFiles = [];
        self.queue = [];
        self.input = element.querySelector('.au-file-input');
        self.list = element.querySelector('.au-attachments-list') || element.querySelector('.au-queue');
        self.count = element.querySelector('.au-attachments-count');
        self.progress = element.querySelector('.au-progress');
        self.errors = element.appendChild(create('div', 'au-errors'));

        var browse = function (e) {
            e.preventDefault();
            self.input.click();
        };
        element.querySelector('.au-select-btn').addEventListener('click', browse);
        var browseButton = options.browseButton && document.getElementById(options.browseButton);
        if (browseButton) browseButton.addEventListener('click', browse);
        self.input.addEventListener('change', function () {
            self.addFiles(self.input.files);
            self.input.value = '';
        });
        var dropZone = options.dropZoneId && document.getElementById(options.dropZoneId);
        if (dropZone) {
            dropZone.addEventListener('dragover', function (e) { e.preventDefault(); });
            dropZone.addEventListener('drop', function (e) {
                e.preventDefault();
                self.addFiles(e.dataTransfer.files);
            });
        }
    }

    /** Checks the files and queues those that pass; uploads at once when autoUpload. */
    Uploader.prototype.addFiles = function (files) {
        var o = this.options;
        this.errors.innerHTML = '';
        for (var i = 0; i < files.length && (o.multiple || i < 1); i++) {
            var error = this._check(files[i]);
            if (error) this._error(error);
            else if (o.multiple) this.queue.push(files[i]);
            else this.queue = [files[i]];
        }
        this._renderQueue();
        if (o.autoUpload !== false) this.startUpload();
    };

    Uploader.prototype._check = function (file) {
        var o = this.options, s = this.strings;
        var ext = (/\.[^.]+$/.exec(file.name) || [''])[0].toLowerCase();
        var allowed = [];
        (o.allowedExtensions || '').split(',').forEach(function (entry) {
            entry = entry.replace(/^\s*\.?|\s+$/g, '').toLowerCase();
            if (entry) allowed.push('.' + entry);
        });
        if (o.multiple && o.maxFiles > 0 && this.completedFiles.length + this.queue.length >= o.maxFiles)
            return format(s.maxFilesReached, { name: file.name, max: o.maxFiles });
        if (allowed.length && allowed.indexOf(ext) < 0)
            return format(s.fileTypeNotAllowed, { name: file.name, ext: ext || file.name, allowed: allowed.join(', ') });
        if (o.maxFileSize > 0 && file.size > o.maxFileSize)
            return format(s.fileTooLarge, { name: file.name, size: formatSize(file.size), max: formatSize(o.maxFileSize) });
        return null;
    };

    /** Uploads the queued files one request each; the legacy startupload call lands here. */
    Uploader.prototype.startUpload = function () {
        if (this.xhr || !this.queue.length) return;
        var self = this, file = this.queue[0], data = new FormData();
        data.append('file', file, file.name);
        var xhr = this.xhr = new XMLHttpRequest();
        xhr.open('POST', this.options.uploadUrl);
        xhr.upload.onprogress = function (e) {
            if (e.lengthComputable) self._showProgress(file, e.loaded / e.total);
        };
        xhr.onload = xhr.onerror = function () { self._uploaded(file, xhr); };
        this._showProgress(file, 0);
        xhr.send(data);
    };

    Uploader.prototype.cancel = function () {
        var xhr = this.xhr;
        this.queue = [];
        this.xhr = null;
        if (xhr) xhr.abort();
        this.progress.style.display = 'none';
        this._renderQueue();
    };

    Uploader.prototype._uploaded = function (file, xhr) {
        var o = this.options, result = null;
        this.xhr = null;
        this.queue.shift();
        try { result = JSON.parse(xhr.responseText); } catch (e) { result = null; }
        if (result && result.Success && result.FileGuid) {
            var entry = { guid: result.FileGuid, name: result.FileName, size: result.FileSize };
            if (o.multiple) this.completedFiles.push(entry);
            else this.completedFiles = [entry];
            this._changed();
        } else {
            this._error(format(this.strings.uploadFailed, {
                name: file.name,
                error: (result && result.ErrorMessage) || xhr.statusText || 'no answer from the server'
            }));
            this._renderQueue();
        }
        if (this.queue.length) return this.startUpload();
        this.progress.style.display = 'none';
        if (o.onQueueComplete) o.onQueueComplete.call(this);
    };

    Uploader.prototype._showProgress = function (file, fraction) {
        if (this.options.showProgress === false) return;
        var self = this, percent = Math.round(fraction * 100);
        var text = this.progress.querySelector('.au-progress-text');
        this.progress.style.display = '';
        this.progress.querySelector('.au-progress-fill').style.width = percent + '%';
        text.innerHTML = '';
        text.appendChild(document.createTextNode(format(this.strings.uploading, { name: file.name, percent: percent }) + ' '));
        var cancel = text.appendChild(create('a', 'au-cancel', this.strings.cancel));
        cancel.href = '#';
        cancel.onclick = function (e) {
            e.preventDefault();
            self.cancel();
        };
    };

    Uploader.prototype._error = function (message) {
        this.errors.appendChild(create('div', 'au-error', message));
    };

    Uploader.prototype._changed = function () {
        this._renderQueue();
        this._syncHiddenField();
        if (this.options.onChange) this.options.onChange.call(this, this.completedFiles);
    };

    /** Lists the uploaded files (with sizes and remove links where the options ask) and the waiting ones. */
    Uploader.prototype._renderQueue = Uploader.prototype._renderAttachments = function () {
        var self = this, o = this.options, s = this.strings;
        this.list.innerHTML = '';
        this.completedFiles.forEach(function (file, index) {
            var row = self.list.appendChild(create('div', 'au-item', file.name));
            if (o.showFileSize !== false) row.appendChild(create('span', 'au-item-size', ' (' + formatSize(file.size) + ')'));
            if (!o.attachmentMode || !o.removable) return;
            var remove = row.appendChild(create('a', 'au-remove', s.remove));
            remove.href = '#';
            remove.onclick = function (e) {
                e.preventDefault();
                self.completedFiles.splice(index, 1);
                self._changed();
            };
        });
        this.queue.forEach(function (file) {
            self.list.appendChild(create('div', 'au-item au-waiting', file.name + ' (' + s.waiting + ')'));
        });
        if (this.count) this.count.textContent = this.completedFiles.length ? this.completedFiles.length + ' file(s)' : '';
    };

    /** Writes the GUIDs of the uploaded files into the hidden field that posts them back. */
    Uploader.prototype._syncHiddenField = function () {
        var field = document.getElementById(this.options.hiddenFieldId);
        if (field) field.value = this.completedFiles.map(function (file) { return file.guid; }).join(',');
    };

    window.AjaxUploader = {
        create: function (element, options) {
            if (!element) return null;
            return (instances[element.id] = new Uploader(element, options || {}));
        },
        getInstance: function (clientId) {
            return instances[clientId] || null;
        }
    };
})(window, document);
