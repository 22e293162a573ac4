/*
 * Shows desktop alerts for incoming calls on the current line device and, when an alert is
 * clicked, asks the business panel to select the caller's address-book entity. StartNotify
 * re-reads LineManager's device and subscribes to its call-added and caller-ID events; StopNotify
 * detaches from the device it last stored. A call-added event clears the remembered caller, and a
 * later caller-ID event sets it when the caller matches an entity. Clicking either alert therefore
 * acts on whatever caller is stored at click time.
 */
using System;
using PELDEBEX.Client.Phone.DeviceState;
using PELDEBEX.Client.Framework;
using PELDEBEX.Library.FormLibrary;
using PELDEBEX.Client.Icon;
using PELDEBEX.Client.Framework.Business;
using PELDEBEX.Client.Framework.Main.BusinessPanel;
using PELDEBEX.Client.Framework.Main.BusinessPanel.EventArgs;
using PELDEBEX.Client.Access.Cache.Shared;
using PELDEBEX.ServerCluster.Common;
using PELDEBEX.Client.Phone.DeviceState.Enum;
using PELDEBEX.Client.Config;
using PELDEBEX.Client.Phone.Device;

namespace PELDEBEX.Client.Phone.Manager 
{
    #region CallerPopup
    /// <summary>
    /// CallerPopup description
    /// </summary>
    public class CallerPopup
    {
        #region Fields

        // caller
        private IEntityItem m_lastCaller;

        /// <summary>
        /// When this object is built inside LineManager's constructor, the instance field there is
        /// already set, so this returns that module rather than creating another, and the device is
        /// still null; StartNotify refreshes it.
        /// </summary>
        private IDeviceState m_device = LineManager.Instance.Device;
        #endregion

        #region Methods

        #region Private methods
        #region StartNotify
        /// <summary>
        /// Start notify
        /// </summary>
        public void StartNotify()
        {
            // Re-read on every start because LineManager creates a new device on each load.
            m_device = LineManager.Instance.Device;
            // No device means no subscriptions, so no alerts appear until a later StartNotify
            // finds one.
            if (m_device == null) return;
            m_device.OnStateCallAdded += m_device_OnStateCallAdded;
            m_device.OnStateCallerId += m_device_OnStateCallerId;
        }
        #endregion

        #region StopNotify
        /// <summary>
        /// Stop notify
        /// </summary>
        public void StopNotify()
        {
            // Uses the stored device; LineManager calls this before closing and nulling its
            // device, so it still refers to the one that was subscribed.
            if (m_device != null)
            {
                m_device.OnStateCallAdded -= m_device_OnStateCallAdded;
                m_device.OnStateCallerId -= m_device_OnStateCallerId;
            }
        }
        #endregion

        #region 当弹出提示框时机点击事件
        /// <summary>
        /// 当popupBox被点击后触发.
        /// </summary>
        private void OnClick()
        {
            // Null when no matched entity has been seen since the last call-added event, in which
            // case a click does nothing.
            if (m_lastCaller == null) return;

            EntityType entityType;
            // Only Person, Company, Contact and CompanyDept callers are handed on; any other
            // entity type returns without an action.
            if (m_lastCaller.EntityType == EntityType.Person)
            {
                entityType = EntityType.Person;
            }
            else if (m_lastCaller.EntityType == EntityType.Company)
            {
                entityType = EntityType.Company;
            }
            else if (m_lastCaller.EntityType == EntityType.Contact)
            {
                entityType = EntityType.Contact;
            }
            else if (m_lastCaller.EntityType == EntityType.CompanyDept)
            {
                entityType = EntityType.CompanyDept;
            }
            else return;

            // The selection carries a single item, the remembered caller.
            SelectItemsArgs actionArgs = new SelectItemsArgs(entityType, new IEntityItem[] { m_lastCaller });
            Actions.PerformAction(ModuleKeys.Main_BusinessPanel_Modules_ctrlBusinessPanel, ActionKeys.Main_BusinessPanel_SupportedKeys_SelectItems, this, actionArgs);
        }
        #endregion
        #endregion
        #endregion

        #region Handlers
        #region m_device_OnStateCallAdded
        private void m_device_OnStateCallAdded(object sender, int addressId, int callId, CallInfo callInfo)
        {
            // Outgoing calls raise no alert.
            if (!callInfo.IfIncoming) return;

            // Cleared so a click on this call's alert cannot select the previous caller; the
            // caller-ID event may set it again.
            m_lastCaller = null;

            // popup box for a incoming call
            if (Telephony.IncomingCallNotification)
                Alert.ShowWithGrouping("Incoming Call", "Incoming Call",
                        ControlIconList.ImageList.Images[ControlIconList.PhoneCall],
                        new Action(OnClick),
                        10, "Soft Phone");
            // auto popup dialer for a incoming call
            if (Telephony.MonitorIncomingCall)
                Actions.PerformAction(ModuleKeys.Phone_LineManager_Modules_LineManager, ActionKeys.Phone_LineManager_SupportedKeys_DialerLoad, this, null);
        }
        #endregion

        #region m_device_OnStateCallerId
        /// <summary>
        /// When the caller has no matched entity, the remembered caller keeps its previous value,
        /// which the call-added event normally has already cleared.
        /// </summary>
        private void m_device_OnStateCallerId(object sender, int addressId, int callId, CallInfo callInfo)
        {
            // The caller-ID alert has its own gate; the dialer auto-popup setting does not apply
            // here.
            if (!Telephony.IncomingCallNotification) return;

            Caller callerId = callInfo.CallerId;
            string strMsg, strTitle;
            // Only when both name and number are missing is the call treated as fully unknown.
            if (callerId.Name == null && callerId.Number == null)
            {
                strTitle = "Unknown incoming call";
                strMsg = "Caller ID is unknown.";
            }
            else if (callerId.Entity == null)
            {
                // Example: a null name, number 555 and out of area gives "555 (out of area) is
                // calling"; each present part carries its own trailing space.
                strTitle = String.Format("{0}{1}{2}is calling",
                    callerId.Name == null ? "" : callerId.Name + ' ',
                    callerId.Number == null ? "" : callerId.Number + ' ',
                    callerId.IfOutOfArea ? "(out of area) " : ""
                    );
                // A null number here formats as an empty string, giving "No match of number '' in
                // your address book."
                strMsg = string.Format("No match of number '{0}' in your address book.",
                    callerId.Number);
            }
            else
            {
                // With a matched entity, the title uses the entity's name and the message invites
                // a click, which selects that entity through OnClick.
                strTitle = string.Format("{0} is calling", callerId.EntityName);
                // Example: a null name, number 555 and not out of area gives "Number: 555 "
                // followed by the click hint on a new line.
                strMsg = string.Format("Number: {0}{1}{2}\nClick here to retrieve information.",
                    callerId.Name == null ? "" : callerId.Name + ' ',
                    callerId.Number == null ? "" : callerId.Number + ' ',
                    callerId.IfOutOfArea ? "(out of area)" : ""
                    );
            }

            // get the last caller
            if (callerId.Entity != null)
                m_lastCaller = CommonDB.GetEntityItem(callerId.Entity);

            // popup box for a incoming call
            Alert.ShowWithGrouping(strTitle, strMsg, 
                ControlIconList.ImageList.Images[ControlIconList.PhoneCall],
                new Action(OnClick),
                10, "Soft Phone");
        }
        #endregion
        #endregion
    }
    #endregion
}
