/*
 * Holds an API name, its localized display name and an ApiAction, with all three set when an
 * instance is created.
 */
using System.Diagnostics;
using IXRORA.Common.Models;

namespace IXRORA.DeviceClient.Models
{
    /// <summary>
    /// As a record, two instances compare equal when all three backing fields are equal.
    /// </summary>
    public record LocalizedViewSystemAction
    {
        /// <summary>
        /// DebuggerBrowsable Never hides the backing fields in the debugger, so only the properties
        /// show.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _apiName;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _localizedName;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ApiAction _systemAction;

        /// <summary>
        /// required makes every object initializer set this property along with the other two; the
        /// setter stores the value without checks.
        /// </summary>
        public required string ApiName
        {
            get { return _apiName; }
            set { _apiName = value; }
        }

        public required string LocalizedName
        {
            get { return _localizedName; }
            set { _localizedName = value; }
        }

        /// <summary>
        /// The setter is public, so this value, like the other two, can still be changed after
        /// creation.
        /// </summary>
        public required ApiAction SystemAction
        {
            get { return _systemAction; }
            set { _systemAction = value;}
        }
    }
}
