using System;
using PELDEBEX.Client.Framework.Business;

namespace PELDEBEX.Client.Phone.DeviceState
{
    /// <summary>
    /// Caller ID of a call, with the address-book entry whose number matches
    /// </summary>
    [Serializable]
    public class Caller
    {
        public string Name { get; set; }
        public string Number { get; set; }

        /// <summary>
        /// The network did not deliver the number
        /// </summary>
        public bool IfOutOfArea
        {
            get { return Number == null; }
        }

        /// <summary>
        /// The matching address-book entry; null when none matches
        /// </summary>
        public IEntityItem Entity { get; set; }

        public string EntityName
        {
            get { return Entity == null ? null : Entity.Name; }
        }
    }
}
