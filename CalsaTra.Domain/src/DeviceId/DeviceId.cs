/*
 * Supplies a per-installation device identifier that is created once and kept in the app-context
 * repository. Init must finish before app start. It loads the stored DeviceInfo, or if none exists
 * it generates an ID from the hardware-based generators in priority order, with a random GUID as
 * the last fallback, and stores it. Get then returns the cached string, and the
 * repository-deletion handler writes the cached ID back so it survives a wipe.
 */
using System;
using System.Threading.Tasks;
using DalnoTro.Utils;
using CalsaTra.Common.Domain.Boot;
using CalsaTra.Domain.Repository;
using CalsaTra.Domain.User.Models;
using Option = DalnoTro.Utils.Option<CalsaTra.Domain.User.Models.DeviceInfo>;

namespace CalsaTra.Domain.DeviceId
{
    public class DeviceId : IDeviceId, IInitAsync
    {
        private readonly IAppContextRepository _appContextRepository;
        
        private readonly ITpmDeviceIdGenerator _tpmDeviceIdGenerator;
        private readonly ISmbiosUuidDeviceIdGenerator _smbiosUuidDeviceIdGenerator;
        private readonly IOemSerialDeviceIdGenerator _oemSerialDeviceIdGenerator;

        private string _deviceId;

        public DeviceId(IAppContextRepository appContextRepository, ITpmDeviceIdGenerator tpmDeviceIdGenerator, ISmbiosUuidDeviceIdGenerator smbiosUuidDeviceIdGenerator, IOemSerialDeviceIdGenerator oemSerialDeviceIdGenerator)
        {
            _appContextRepository = appContextRepository;
            _tpmDeviceIdGenerator = tpmDeviceIdGenerator;
            _smbiosUuidDeviceIdGenerator = smbiosUuidDeviceIdGenerator;
            _oemSerialDeviceIdGenerator = oemSerialDeviceIdGenerator;

            appContextRepository.RepositoryDeleted += OnRepositoryDeleted;
        }

        public bool InitMustBeAwaitedBeforeAppStart => true;

        public async Task Init()
        {
            var deviceId = await GetUniqueDeviceId();
            _deviceId = deviceId.ToString();
        }

        /// <summary>
        /// Throws if called before Init has completed.
        /// </summary>
        public string Get() =>
                _deviceId ?? throw new InvalidOperationException("DeviceId was not initialized");

        private async Task<Guid> GetUniqueDeviceId()
        {
            var deviceInfo = await _appContextRepository.Get<DeviceInfo>();
            if (deviceInfo.HasValue)
            {
                return deviceInfo.Value.DeviceId;
            }

            deviceInfo = new DeviceInfo() { DeviceId = Generate() };
            await _appContextRepository.Overwrite(deviceInfo);
            return deviceInfo.Value.DeviceId;
        }

        private Guid Generate() {
            // Each generator returns null when it cannot produce an ID, which passes the choice on
            // to the next one: TPM, then SMBIOS UUID, then OEM serial, then random.
            return _tpmDeviceIdGenerator.Generate() ??
                   _smbiosUuidDeviceIdGenerator.Generate() ??
                   _oemSerialDeviceIdGenerator.Generate() ??
                   GenerateRandom();
        }

        private static Guid GenerateRandom() => Guid.NewGuid();

        private void OnRepositoryDeleted(object sender, EventArgs e)
        {
            // Nothing is written back if the repository is deleted before Init has set the ID.
            if (_deviceId != null)
            {
                _appContextRepository.Overwrite(new DeviceInfo {DeviceId = Guid.Parse(_deviceId)}.ToOption());
            }
        }
    }
}
