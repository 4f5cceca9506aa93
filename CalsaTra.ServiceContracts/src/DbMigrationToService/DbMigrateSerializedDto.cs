/*
 * App command that carries local data already turned into strings, plus four byte-array values,
 * for migration to the service. The top-level strings describe the whole install, and
 * UserDataSerialized holds one entry per user with the same kind of per-user strings. HasData is
 * the only computed member.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using CalsaTra.ServiceContracts.Messaging;

namespace CalsaTra.ServiceContracts.DbMigrationToService
{
    [ExcludeFromCodeCoverage]
    public class DbMigrateSerializedDto : IAppCommand
    {
        /// <summary>
        /// Starts as an empty list, so a new instance reports HasData false until users are added.
        /// </summary>
        public List<UserDataSerialized> SerializedUserData { get; set; } = new List<UserDataSerialized>();
        public string OrganizationInfoSerialized { get; set; }
        public string UserInfoSerialized { get; set; }
        public string DeviceInfoSerialized { get; set; }
        public string IsAutoStartDisabledSerialized { get; set; }
        public string PrivacyPolicyStateSerialized { get; set; }
        public string DbMigrationsSerialized { get; set; }
        public byte[] TokenProtected { get; set; }
        public byte[] RefreshTokenProtected { get; set; }
        public byte[] VpnUserNameProtected { get; set; }
        public byte[] VpnPasswordProtected { get; set; }

        /// <summary>
        /// True only when at least one per-user entry exists; the top-level strings and byte arrays
        /// are not checked.
        /// </summary>
        public bool HasData
        {
            get
            {
                return SerializedUserData.Any();
            }
        }

        public class UserDataSerialized
        {
            public string UserId { get; set; }
            public string UserGatewaysSerialized { get; set; }
            public string UserCentralizedSettingsSerialized { get; set; }
            public string UserServicesSerialized { get; set; }
            public string SettingsModelSerialized { get; set; }
            public string DspInstructionDtoSerialized { get; set; }
            public string TosStateSerialized { get; set; }

#pragma warning disable MA0094
            public string DbMigrationsSerialized { get; set; }
#pragma warning restore MA0094
        }
    }
}
