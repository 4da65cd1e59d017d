/*
 * Manages an online license for one product id on one machine: it activates, verifies and releases
 * keys against an HTTP server, keeps the last good server answer in a DPAPI-encrypted file, and
 * decides validity locally from that cache. The singleton loads the cache, validates it and starts
 * a background refresh when first used. Later refreshes are throttled by a shared next-refresh
 * tick value, so only one runs at a time. Local state lives behind one lock, and changes are
 * announced through LicenseChanged. Two WinForms dialogs show the state and let the user activate
 * or re-check through the same singleton.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Win32;

namespace BelbeVan.Helps
{
    /// <summary>
    /// Bản quyền online RITOOL_PRO. Client bind mã máy, kiểm tra server theo chu kỳ và giữ cache mã hóa
    /// bằng DPAPI để vẫn dùng được tối đa 7 ngày khi mất mạng.
    /// </summary>
    public sealed class LicenseCenter
    {
        public const string ProductId = "RITOOL_PRO";
        public const string DefaultServerUrl = "https://activation.example";

        /// <summary>
        /// How long a cached success counts without reaching the server, measured from the last
        /// successful verify.
        /// </summary>
        private static readonly TimeSpan OfflineGracePeriod = TimeSpan.FromDays(7);
        /// <summary>
        /// After a refresh starts, the next automatic one waits this long. A server denial shortens
        /// the wait to RetryInterval.
        /// </summary>
        private static readonly TimeSpan RefreshInterval = TimeSpan.FromHours(6);
        private static readonly TimeSpan RetryInterval = TimeSpan.FromMinutes(2);

        /// <summary>
        /// Web defaults give camelCase names. Case-insensitive matching also accepts other casings
        /// in server replies and in the cache file.
        /// </summary>
        private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web)
        {
            PropertyNameCaseInsensitive = true,
        };

        /// <summary>
        /// Extra DPAPI entropy: a SHA-256 of a fixed string. Protect and Unprotect must use the
        /// same bytes, so changing the string makes existing cache files unreadable, and LoadCache
        /// then falls back to an empty cache.
        /// </summary>
        private static readonly byte[] StoreEntropy = SHA256.HashData(
            Encoding.UTF8.GetBytes("BelbeVan.RITOOL_PRO.LicenseCache.v1"));
        private static readonly string LicenseDirectory = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "BelbeVan", "License");
        private static readonly string LicenseFile = Path.Combine(LicenseDirectory, "license.dat");

        /// <summary>
        /// Guards _cache and the public state properties. Methods ending in NoLock expect the
        /// caller to hold it already.
        /// </summary>
        private readonly object _gate = new();
        /// <summary>
        /// Lets one server verify run at a time, even across awaits, which a Monitor lock cannot
        /// span.
        /// </summary>
        private readonly SemaphoreSlim _networkGate = new(1, 1);
        private readonly HttpClient _httpClient;

        private LicenseCache _cache = new();
        /// <summary>
        /// UTC ticks before which a non-forced refresh is skipped. It is read and written only
        /// through Interlocked, because background tasks touch it.
        /// </summary>
        private long _nextRefreshUtcTicks;
        /// <summary>
        /// Set to 1 while a BeginRefresh task is running. It is swapped atomically so that only one
        /// background task starts.
        /// </summary>
        private int _backgroundRefreshRunning;

        private static readonly Lazy<LicenseCenter> LazyInstance = new(() => new LicenseCenter());
        public static LicenseCenter Instance => LazyInstance.Value;

        public event EventHandler LicenseChanged;

        /// <summary>
        /// The order matters: ServerUri must exist before the HttpClient takes it as BaseAddress,
        /// and the cache must be loaded before Validate reads it. MachineId is already set by its
        /// property initializer, which runs before this body.
        /// </summary>
        private LicenseCenter()
        {
            Directory.CreateDirectory(LicenseDirectory);
            ServerUri = ResolveServerUri();

            var handler = new SocketsHttpHandler
            {
                AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate | DecompressionMethods.Brotli,
                PooledConnectionLifetime = TimeSpan.FromMinutes(10),
                ConnectTimeout = TimeSpan.FromSeconds(10),
            };
            _httpClient = new HttpClient(handler)
            {
                BaseAddress = ServerUri,
                Timeout = TimeSpan.FromSeconds(25),
            };
            _httpClient.DefaultRequestHeaders.UserAgent.ParseAdd("BelbeVan/1.0");

            LoadCache();
            Validate();
            BeginRefresh();
        }

        public bool IsValid { get; private set; }
        public string Reason { get; private set; } = "Chưa kiểm tra bản quyền";
        public DateTimeOffset? ActivatedAtUtc { get; private set; }
        public DateTimeOffset? ExpiresAtUtc { get; private set; }
        public DateTimeOffset? LastVerifiedUtc { get; private set; }
        /// <summary>
        /// Computed once per process by a helper. It is sent with every request and compared
        /// against the cached machine id.
        /// </summary>
        public string MachineId { get; } = HardwareFingerprint.GetMachineId();
        public Uri ServerUri { get; }

        /// <summary>
        /// Re-evaluates validity from the cache only, with no network call. It raises
        /// LicenseChanged only when the validity flag or the reason text actually changed, so
        /// repeated calls are quiet.
        /// </summary>
        public void Validate()
        {
            bool changed;
            lock (_gate)
            {
                var previous = IsValid;
                var previousReason = Reason;
                ApplyLocalValidationNoLock(DateTimeOffset.UtcNow);
                changed = previous != IsValid || !string.Equals(previousReason, Reason, StringComparison.Ordinal);
            }

            if (changed)
                LicenseChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Fire-and-forget refresh. Without force it does nothing until the scheduled tick arrives.
        /// The flag exchange makes a second caller return at once while a task is still running.
        /// </summary>
        public void BeginRefresh(bool force = false)
        {
            if (!force && DateTime.UtcNow.Ticks < Interlocked.Read(ref _nextRefreshUtcTicks))
                return;

            if (Interlocked.Exchange(ref _backgroundRefreshRunning, 1) != 0)
                return;

            _ = Task.Run(async () =>
            {
                try
                {
                    await RefreshFromServerAsync(force).ConfigureAwait(false);
                }
                finally
                {
                    // Reset in finally, so an exception inside the refresh cannot leave background
                    // refreshes blocked for good.
                    Interlocked.Exchange(ref _backgroundRefreshRunning, 0);
                }
            });
        }

        /// <summary>
        /// Activation has two steps. First the server binds the key to this machine, then a forced
        /// verify fills the cache with its dates. The call counts as a success only if that verify
        /// passes, and otherwise the message is the resulting Reason.
        /// </summary>
        public async Task<(bool success, string message)> ActivateAsync(string licenseKey, CancellationToken cancellationToken = default)
        {
            // Keys are compared upper-case, so " ab12cd " and "AB12CD" give the same request.
            // Anything shorter than 6 characters after trimming is rejected before any network
            // call.
            var normalizedKey = (licenseKey ?? string.Empty).Trim().ToUpperInvariant();
            if (normalizedKey.Length < 6)
                return (false, "Mã bản quyền không hợp lệ.");

            try
            {
                using var response = await _httpClient.PostAsJsonAsync(
                    "api/activate",
                    new
                    {
                        licenseKey = normalizedKey,
                        machineId = MachineId,
                        productId = ProductId,
                    },
                    JsonOptions,
                    cancellationToken).ConfigureAwait(false);

                var payload = await ReadResponseAsync(response, cancellationToken).ConfigureAwait(false);
                if (!response.IsSuccessStatusCode || payload?.Valid != true)
                    return (false, payload?.Error ?? $"Server từ chối kích hoạt ({(int)response.StatusCode}).");

                lock (_gate)
                {
                    // The key is saved before verifying, so it survives even if the verify request
                    // below fails. Validity is not set here; the verify decides it.
                    _cache.LicenseKey = normalizedKey;
                    SaveCacheNoLock();
                }

                var verified = await RefreshFromServerAsync(force: true, cancellationToken).ConfigureAwait(false);
                return verified ? (true, "Kích hoạt thành công.") : (false, Reason);
            }
            catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
            {
                return (false, "Server phản hồi quá chậm. Vui lòng thử lại.");
            }
            catch (HttpRequestException exception)
            {
                return (false, "Không kết nối được server bản quyền: " + exception.Message);
            }
            catch (Exception exception)
            {
                return (false, "Lỗi kích hoạt: " + exception.Message);
            }
        }

        /// <summary>
        /// Returns whether the server confirmed the key in this call. The result falls into one of
        /// three outcomes: a confirmed key is written to the cache; a 4xx denial marks the cache
        /// invalid; any other failure falls back to the offline grace rules in ApplyNetworkFailure.
        /// </summary>
        public async Task<bool> RefreshFromServerAsync(bool force = false, CancellationToken cancellationToken = default)
        {
            await _networkGate.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                // Re-checked under the semaphore, because a caller that waited may find another
                // call has just refreshed. In that case it returns the current local verdict
                // instead of sending a request.
                if (!force && Interlocked.Read(ref _nextRefreshUtcTicks) > DateTime.UtcNow.Ticks)
                    return IsValid;

                // The next refresh is moved forward before the request goes out, so concurrent
                // callers skip, and a failed request is not retried until RefreshInterval has
                // passed.
                Interlocked.Exchange(ref _nextRefreshUtcTicks, DateTime.UtcNow.Add(RefreshInterval).Ticks);

                LicenseCache snapshot;
                lock (_gate)
                {
                    // A shallow copy is enough: every member is a value type or a string, so the
                    // network call can read the key without holding the lock.
                    snapshot = _cache.Clone();
                }

                if (string.IsNullOrWhiteSpace(snapshot.LicenseKey))
                {
                    // With no stored key there is nothing to verify, so the local state is wiped.
                    // This also raises LicenseChanged.
                    lock (_gate)
                    {
                        ClearLocalCache();
                    }
                    return false;
                }

                using var response = await _httpClient.PostAsJsonAsync(
                    "api/verify",
                    new
                    {
                        licenseKey = snapshot.LicenseKey,
                        machineId = MachineId,
                        productId = ProductId,
                    },
                    JsonOptions,
                    cancellationToken).ConfigureAwait(false);
                // Taken right after the reply arrives, so the grace period counts from the moment
                // the server actually answered.
                var finishedUtc = DateTimeOffset.UtcNow;

                var payload = await ReadResponseAsync(response, cancellationToken).ConfigureAwait(false);
                if (response.IsSuccessStatusCode && payload?.Valid == true)
                {
                    lock (_gate)
                    {
                        _cache.LicenseKey = snapshot.LicenseKey;
                        _cache.ProductId = ProductId;
                        _cache.MachineId = MachineId;
                        // The server's activation time wins. If the server omits it, the earlier
                        // cached value is kept. Expiry is always replaced, and a missing expiry
                        // means no end date.
                        _cache.ActivatedAtUtc = payload.ActivatedAt ?? snapshot.ActivatedAtUtc;
                        _cache.ExpiresAtUtc = payload.ExpiresAt;
                        _cache.Valid = true;
                        _cache.LastVerifiedUtc = finishedUtc;
                        _cache.LastObservedUtc = finishedUtc;
                        SaveCacheNoLock();
                    }

                    // Recomputes IsValid and Reason from the freshly saved cache, and raises the
                    // change event if they moved.
                    Validate();
                    return true;
                }

                if (IsAuthoritativeDeny(response.StatusCode))
                {
                    var reason = payload?.Error ?? $"Server từ chối xác minh bản quyền ({(int)response.StatusCode}).";
                    lock (_gate)
                    {
                        _cache.Valid = false;
                        _cache.LastObservedUtc = finishedUtc;
                        SaveCacheNoLock();
                        IsValid = false;
                        Reason = reason;
                        // After a denial, the next check comes after 2 minutes instead of 6 hours,
                        // so a key fixed on the server side is picked up soon.
                        Interlocked.Exchange(ref _nextRefreshUtcTicks, DateTime.UtcNow.Add(RetryInterval).Ticks);
                    }
                    LicenseChanged?.Invoke(this, EventArgs.Empty);
                    return false;
                }

                // Any other status (408, 429, 5xx, or an odd success without Valid) is treated as
                // a connectivity problem, not a verdict on the key.
                ApplyNetworkFailure("Không xác minh được bản quyền: " + response.ReasonPhrase);
                return false;
            }
            catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
            {
                ApplyNetworkFailure("Xác minh bản quyền quá thời gian cho phép.");
                return false;
            }
            catch (HttpRequestException exception)
            {
                ApplyNetworkFailure("Không kết nối được server bản quyền: " + exception.Message);
                return false;
            }
            catch (Exception exception)
            {
                ApplyNetworkFailure("Lỗi xác minh bản quyền: " + exception.Message);
                return false;
            }
            finally
            {
                _networkGate.Release();
            }
        }

        /// <summary>
        /// Asks the server to unbind the given key from this machine. Only a confirmed release
        /// wipes the local cache, and it does so whichever key the cache held.
        /// </summary>
        public async Task<(bool success, string message)> ReleaseAsync(string licenseKey = null, CancellationToken cancellationToken = default)
        {
            var normalizedKey = (licenseKey ?? string.Empty).Trim().ToUpperInvariant();
            if (normalizedKey.Length < 6)
                return (false, "Nhập mã bản quyền cần gỡ khỏi máy này.");

            try
            {
                using var response = await _httpClient.PostAsJsonAsync(
                    "api/release",
                    new
                    {
                        licenseKey = normalizedKey,
                        machineId = MachineId,
                        productId = ProductId,
                    },
                    JsonOptions,
                    cancellationToken).ConfigureAwait(false);
                var payload = await ReadResponseAsync(response, cancellationToken).ConfigureAwait(false);

                if (!response.IsSuccessStatusCode || payload?.Valid != true)
                    return (false, payload?.Error ?? $"Server không gỡ được máy ({(int)response.StatusCode}).");

                lock (_gate)
                {
                    ClearLocalCache();
                }
                return (true, "Đã gỡ bản quyền khỏi máy này.");
            }
            catch (Exception exception)
            {
                return (false, "Không gỡ được bản quyền: " + exception.Message);
            }
        }

        /// <summary>
        /// Only the validity flag and expiry are shown. A missing expiry prints as permanent, and
        /// the date is converted to local time.
        /// </summary>
        public string StatusText()
        {
            lock (_gate)
            {
                if (!IsValid)
                    return "Bản quyền: chưa kích hoạt";
                var expiry = ExpiresAtUtc?.ToLocalTime().ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) ?? "vĩnh viễn";
                return $"Bản quyền hợp lệ • hạn {expiry}";
            }
        }

        /// <summary>
        /// Validates first, so the status line reflects the current clock, and starts a throttled
        /// refresh. The items show the state at this moment and do not update later.
        /// </summary>
        public void AppendMenuItems(ToolStripDropDown menu)
        {
            Validate();
            BeginRefresh();

            menu.Items.Add(new ToolStripMenuItem(StatusText()) { Enabled = false });
            menu.Items.Add(new ToolStripMenuItem("Máy: " + MaskMachineId(MachineId)) { Enabled = false });
            menu.Items.Add(new ToolStripSeparator());
            menu.Items.Add(new ToolStripMenuItem("Kích hoạt / kiểm tra…", null, (_, _) => ShowActivateDialog()));
            menu.Items.Add(new ToolStripMenuItem("Thông tin bản quyền…", null, (_, _) =>
            {
                using var dialog = new LicenseInfoForm(this);
                dialog.ShowDialog();
            }));
            // The handler resumes on the UI thread, which the message box in
            // ShowReleaseDialogAsync needs.
            menu.Items.Add(new ToolStripMenuItem("Gỡ bản quyền khỏi máy…", null, async (_, _) =>
            {
                await ShowReleaseDialogAsync().ConfigureAwait(true);
            }));
        }

        public void ShowActivateDialog()
        {
            using var dialog = new ActivateForm();
            dialog.ShowDialog();
        }

        /// <summary>
        /// A cancelled input box sends nothing. Otherwise the user sees the server's message, with
        /// an error icon when the release failed.
        /// </summary>
        private async Task ShowReleaseDialogAsync()
        {
            using var dialog = new InputBox("Nhập mã bản quyền để gỡ khỏi máy");
            if (dialog.ShowDialog() != DialogResult.OK)
                return;

            var (success, message) = await ReleaseAsync(dialog.Value).ConfigureAwait(true);
            MessageBox.Show(message, "BelbeVan", MessageBoxButtons.OK,
                success ? MessageBoxIcon.Information : MessageBoxIcon.Error);
        }

        /// <summary>
        /// Decides what a failed request means. If the cache still passes local checks, Reason
        /// shows the grace days left. For example, verified 2.3 days ago gives 7 − 2.3 = 4.7, which
        /// rounds up to 5. Otherwise the network message is put before the local reason.
        /// </summary>
        private void ApplyNetworkFailure(string message)
        {
            lock (_gate)
            {
                ApplyLocalValidationNoLock(DateTimeOffset.UtcNow);
                if (IsValid)
                {
                    var remaining = OfflineGracePeriod - (DateTimeOffset.UtcNow - _cache.LastVerifiedUtc);
                    Reason = $"Đang dùng cache bản quyền; cần online lại trong {Math.Max(0, Math.Ceiling(remaining.TotalDays))} ngày.";
                }
                else
                {
                    Reason = message + " " + Reason;
                }
            }
            LicenseChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Caller must hold _gate. The checks run in a fixed order, and the first failing one sets
        /// Reason and leaves IsValid false: cache flag, then product and machine match, then a last
        /// verify within 7 days, then the clock not moved back, then expiry.
        /// </summary>
        private void ApplyLocalValidationNoLock(DateTimeOffset now)
        {
            IsValid = false;
            ActivatedAtUtc = _cache.ActivatedAtUtc;
            ExpiresAtUtc = _cache.ExpiresAtUtc;
            // MinValue is the never-verified default of a fresh cache, and it is exposed as null.
            LastVerifiedUtc = _cache.LastVerifiedUtc == DateTimeOffset.MinValue ? null : _cache.LastVerifiedUtc;

            if (!_cache.Valid)
            {
                Reason = "Chưa có bản quyền hợp lệ trên máy này.";
                return;
            }
            if (!string.Equals(_cache.ProductId, ProductId, StringComparison.Ordinal)
                || !string.Equals(_cache.MachineId, MachineId, StringComparison.Ordinal))
            {
                Reason = "Cache bản quyền không thuộc sản phẩm hoặc máy này.";
                return;
            }
            if (_cache.LastVerifiedUtc == DateTimeOffset.MinValue || now - _cache.LastVerifiedUtc > OfflineGracePeriod)
            {
                Reason = "Đã quá 7 ngày chưa xác minh với server. Hãy kết nối Internet.";
                return;
            }
            // If a stored timestamp is more than 10 minutes ahead of now, the system clock was
            // moved back. Without this check, the grace window and the expiry could be stretched
            // by turning the clock back.
            if (_cache.LastVerifiedUtc - now > TimeSpan.FromMinutes(10) || _cache.LastObservedUtc - now > TimeSpan.FromMinutes(10))
            {
                Reason = "Đồng hồ hệ thống bị lùi. Hãy chỉnh đúng ngày giờ và xác minh lại.";
                return;
            }
            if (_cache.ExpiresAtUtc is { } expiry && now > expiry)
            {
                Reason = $"Bản quyền đã hết hạn ngày {expiry.ToLocalTime():yyyy-MM-dd}.";
                return;
            }

            IsValid = true;
            Reason = "OK";
            // LastObservedUtc feeds the clock-rollback check. It is advanced at most once per
            // hour, so frequent Validate calls do not rewrite the file each time.
            if (now - _cache.LastObservedUtc > TimeSpan.FromHours(1))
            {
                _cache.LastObservedUtc = now;
                SaveCacheNoLock();
            }
        }

        private void LoadCache()
        {
            lock (_gate)
            {
                try
                {
                    if (!File.Exists(LicenseFile))
                        return;

                    var encryptedBytes = File.ReadAllBytes(LicenseFile);
                    // CurrentUser scope means only the same Windows user can decrypt the file.
                    // Another user's file, or a damaged one, throws and is caught below.
                    var clearBytes = ProtectedData.Unprotect(encryptedBytes, StoreEntropy, DataProtectionScope.CurrentUser);
                    _cache = JsonSerializer.Deserialize<LicenseCache>(clearBytes, JsonOptions) ?? new LicenseCache();
                }
                catch
                {
                    _cache = new LicenseCache();
                    Reason = "Cache bản quyền hỏng hoặc thuộc tài khoản Windows khác.";
                }
            }
        }

        /// <summary>
        /// Caller must hold _gate. The file is written to a temp file and then moved over the old
        /// one, so an interrupted write leaves the previous cache intact. Failures are ignored, and
        /// the in-memory cache stays current for this session.
        /// </summary>
        private void SaveCacheNoLock()
        {
            try
            {
                Directory.CreateDirectory(LicenseDirectory);
                var clearBytes = JsonSerializer.SerializeToUtf8Bytes(_cache, JsonOptions);
                var encryptedBytes = ProtectedData.Protect(clearBytes, StoreEntropy, DataProtectionScope.CurrentUser);
                var temp = LicenseFile + ".tmp";
                File.WriteAllBytes(temp, encryptedBytes);
                File.Move(temp, LicenseFile, overwrite: true);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Resets everything to the unlicensed state and deletes the file. The lock is re-entrant,
        /// so callers that already hold _gate can call this.
        /// </summary>
        private void ClearLocalCache()
        {
            lock (_gate)
            {
                _cache = new LicenseCache();
                IsValid = false;
                ActivatedAtUtc = null;
                ExpiresAtUtc = null;
                LastVerifiedUtc = null;
                Reason = "Đã gỡ bản quyền khỏi máy.";
                try { if (File.Exists(LicenseFile)) File.Delete(LicenseFile); } catch { }
            }
            LicenseChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// An empty body gives null, which callers treat as a missing payload. Malformed JSON
        /// throws and reaches the callers' catch blocks.
        /// </summary>
        private static async Task<ServerResponse> ReadResponseAsync(HttpResponseMessage response, CancellationToken cancellationToken)
        {
            var body = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
            if (string.IsNullOrWhiteSpace(body))
                return null;
            return JsonSerializer.Deserialize<ServerResponse>(body, JsonOptions);
        }

        /// <summary>
        /// The environment variable comes first, then the HKCU registry value, then the default. A
        /// URL that cannot be parsed, or plain http to a non-loopback host, also falls back to the
        /// default.
        /// </summary>
        private static Uri ResolveServerUri()
        {
            var configured = Environment.GetEnvironmentVariable("BELBEVAN_LICENSE_SERVER_URL");
            if (string.IsNullOrWhiteSpace(configured))
            {
                try { configured = Registry.GetValue(@"HKEY_CURRENT_USER\Software\BelbeVan", "LicenseServerUrl", null)?.ToString(); } catch { configured = null; }
            }
            var value = string.IsNullOrWhiteSpace(configured) ? DefaultServerUrl : configured.Trim();
            if (!Uri.TryCreate(value.TrimEnd('/') + "/", UriKind.Absolute, out var uri))
                return new Uri(DefaultServerUrl + "/");
            var isLoopback = uri.IsLoopback || string.Equals(uri.Host, "localhost", StringComparison.OrdinalIgnoreCase);
            if (uri.Scheme != Uri.UriSchemeHttps && !isLoopback)
                return new Uri(DefaultServerUrl + "/");
            return uri;
        }

        /// <summary>
        /// Lỗi 4xx là server từ chối bản quyền; quá thời gian (408), quá tải (429) và lỗi 5xx là sự cố mạng/server.
        /// </summary>
        private static bool IsAuthoritativeDeny(HttpStatusCode statusCode)
        {
            // For example, 403 gives true (a denial), while 408, 429 and 500 give false
            // (transient).
            var code = (int)statusCode;
            return code >= 400 && code < 500
                && statusCode != HttpStatusCode.RequestTimeout
                && statusCode != HttpStatusCode.TooManyRequests;
        }

        private static string MaskMachineId(string value)
        {
            // Long ids keep the first 8 and the last 6 characters. For example, a 20-character id
            // shows 8 characters, "…", then 6. Ids of 16 characters or fewer are shown in full.
            return value.Length > 16 ? value[..8] + "…" + value[^6..] : value;
        }

        private sealed partial class LicenseCache
        {
            public bool Valid { get; set; }
            public DateTimeOffset LastVerifiedUtc { get; set; }
            public DateTimeOffset LastObservedUtc { get; set; }
            public DateTimeOffset? ActivatedAtUtc { get; set; }
            public DateTimeOffset? ExpiresAtUtc { get; set; }
            public string ProductId { get; set; } = string.Empty;
            public string MachineId { get; set; } = string.Empty;
            public string LicenseKey { get; set; } = string.Empty;

            public LicenseCache Clone() => (LicenseCache)MemberwiseClone();
        }

        /// <summary>
        /// The reply body shared by activate, verify and release. Valid is what decides success,
        /// and Error is shown to the user when present.
        /// </summary>
        private sealed class ServerResponse
        {
            public bool Valid { get; set; }
            public string Error { get; set; }
            public DateTimeOffset? ActivatedAt { get; set; }
            public DateTimeOffset? ExpiresAt { get; set; }
        }
    }

    /// <summary>
    /// Dialog for entering a key and re-checking. It talks to the singleton directly and refreshes
    /// its own status label after each action, rather than listening to LicenseChanged.
    /// </summary>
    public sealed class ActivateForm : Form
    {
        private readonly TextBox _licenseKey = new() { PlaceholderText = "Nhập mã RITOOL_PRO", Dock = DockStyle.Fill };
        private readonly Label _status = new() { AutoSize = true, Dock = DockStyle.Fill };
        private readonly Button _activate = new() { Text = "Kích hoạt", AutoSize = true };
        private readonly Button _verify = new() { Text = "Kiểm tra server", AutoSize = true };

        public ActivateForm()
        {
            Text = "Bản quyền BelbeVan";
            Width = 720;
            Height = 285;
            StartPosition = FormStartPosition.CenterScreen;
            Font = SystemFonts.MessageBoxFont;
            MinimizeBox = false;
            MaximizeBox = false;

            var machineId = new TextBox { ReadOnly = true, Text = LicenseCenter.Instance.MachineId, Dock = DockStyle.Fill };
            var copyMachineId = new Button { Text = "Sao chép", AutoSize = true };
            copyMachineId.Click += (_, _) => Clipboard.SetText(machineId.Text);

            var machineRow = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2 };
            machineRow.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            machineRow.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            machineRow.Controls.Add(machineId, 0, 0);
            machineRow.Controls.Add(copyMachineId, 1, 0);

            var buttons = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.LeftToRight, AutoSize = true };
            buttons.Controls.Add(_activate);
            buttons.Controls.Add(_verify);

            var table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 5, Padding = new Padding(12) };
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 135));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            table.Controls.Add(new Label { Text = "Mã máy:", AutoSize = true }, 0, 0);
            table.Controls.Add(machineRow, 1, 0);
            table.Controls.Add(new Label { Text = "Mã bản quyền:", AutoSize = true }, 0, 1);
            table.Controls.Add(_licenseKey, 1, 1);
            table.Controls.Add(new Label { Text = "Server:", AutoSize = true }, 0, 2);
            table.Controls.Add(new Label { Text = LicenseCenter.Instance.ServerUri.ToString(), AutoSize = true }, 1, 2);
            table.Controls.Add(new Label { Text = "Trạng thái:", AutoSize = true }, 0, 3);
            table.Controls.Add(_status, 1, 3);
            table.Controls.Add(buttons, 1, 4);
            Controls.Add(table);

            // A valid license shows the expiry summary. Otherwise the reason for failure is shown.
            _status.Text = LicenseCenter.Instance.IsValid ? LicenseCenter.Instance.StatusText() : LicenseCenter.Instance.Reason;
            _activate.Click += async (_, _) =>
            {
                SetBusy(true);
                try
                {
                    // ConfigureAwait(true) resumes on the UI thread, so the label, the message box
                    // and Close can be touched safely.
                    var (ok, message) = await LicenseCenter.Instance.ActivateAsync(_licenseKey.Text).ConfigureAwait(true);
                    _status.Text = message;
                    if (ok)
                    {
                        MessageBox.Show(message, "BelbeVan", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        DialogResult = DialogResult.OK;
                        Close();
                    }
                }
                finally { SetBusy(false); }
            };
            _verify.Click += async (_, _) =>
            {
                SetBusy(true);
                try
                {
                    // The forced verify ignores the refresh schedule. Its bool result is not
                    // needed, because the label reads the updated singleton state instead.
                    await LicenseCenter.Instance.RefreshFromServerAsync(force: true).ConfigureAwait(true);
                    _status.Text = LicenseCenter.Instance.IsValid ? LicenseCenter.Instance.StatusText() : LicenseCenter.Instance.Reason;
                }
                finally { SetBusy(false); }
            };
        }

        /// <summary>
        /// Disables both buttons while a request runs, so the user cannot start overlapping
        /// activate or verify calls from this dialog.
        /// </summary>
        private void SetBusy(bool busy)
        {
            _activate.Enabled = !busy;
            _verify.Enabled = !busy;
            UseWaitCursor = busy;
        }
    }

    /// <summary>
    /// Read-only summary of the license state, captured once when the dialog is built.
    /// </summary>
    public sealed class LicenseInfoForm : Form
    {
        public LicenseInfoForm(LicenseCenter license)
        {
            Text = "Thông tin bản quyền BelbeVan";
            Width = 620;
            Height = 300;
            StartPosition = FormStartPosition.CenterScreen;
            Font = SystemFonts.MessageBoxFont;
            var box = new TextBox
            {
                ReadOnly = true,
                Multiline = true,
                Dock = DockStyle.Fill,
                ScrollBars = ScrollBars.Vertical,
                Text =
                    $"Sản phẩm: {LicenseCenter.ProductId}\r\n" +
                    $"Trạng thái: {license.StatusText()}\r\n" +
                    $"Mã máy: {license.MachineId}\r\n" +
                    $"Kích hoạt UTC: {FormatDate(license.ActivatedAtUtc)}\r\n" +
                    $"Hết hạn UTC: {FormatDate(license.ExpiresAtUtc, "Vĩnh viễn")}\r\n" +
                    $"Xác minh gần nhất UTC: {FormatDate(license.LastVerifiedUtc)}\r\n" +
                    $"Server: {license.ServerUri}\r\n" +
                    $"Chi tiết: {license.Reason}",
            };
            Controls.Add(box);
        }

        /// <summary>
        /// Formats a date in UTC with a fixed pattern. A null value prints the fallback text, such
        /// as "Vĩnh viễn" for a license with no expiry.
        /// </summary>
        private static string FormatDate(DateTimeOffset? value, string fallback = "-")
        {
            return value?.UtcDateTime.ToString("yyyy-MM-dd HH:mm:ss 'UTC'", CultureInfo.InvariantCulture) ?? fallback;
        }
    }
}
