/*
 * Base for sensor points that keep a configuration-validity flag current. Each instance subscribes
 * in its constructor to interlocking changes and level start and recomputes validity through the
 * subclass's IsConfigurationValid. Destroy removes both subscriptions. By default, config pasting
 * does nothing and reports not transferable.
 */
using System;
using System.Collections.Generic;
using Game.Board;
using Game.Train;
using UnityEngine;
using UnityEngine.Events;
using Utils;

#nullable enable
namespace Game.Railroad
{
    public abstract class TrackAccessory : Point, IConfigTransferable
    {
        public enum AccessoryType
        {
            RoutingSensor,
            ArrivalSensor,
            DepartureSensor,
            AutoblockRoutingSensor,
            AutoblockArrivalSensor,
        }

        bool validConfiguration;
        public readonly AccessoryType Type;
        public Node? BelongsTo { get; set; }
        public bool ConfigurationIsValid
        {
            get
            {
                return validConfiguration;
            }
            private set
            {
                // The board node is refreshed only when validity actually changes.
                if (value == validConfiguration)
                {
                    return;
                }
                validConfiguration = value;
                GetBoardNode()?.Refresh();
            }
        }

        public TrackAccessory(AccessoryType type)
        {
            Type = type;
            // Both subscriptions must be removed in Destroy; otherwise the event manager keeps
            // calling into destroyed accessories.
            Context.Ctx.Deps.EventManager.InterlockingChanged += CheckConfiguration;
            Context.Ctx.Deps.EventManager.StartListening(Context.Ctx.Deps.EventManager.LevelStarted, CheckConfigurationValid);
        }

        public void CheckConfiguration()
        {
            ConfigurationIsValid = IsConfigurationValid();
        }

        public abstract bool IsConfigurationValid();

        /// <summary>
        /// Adapts the listener signature and ignores the event arguments.
        /// </summary>
        private void CheckConfigurationValid(object[] args)
        {
            CheckConfiguration();
        }

        public virtual void PasteConfig(ISavedNodeState savedState) { }

        /// <summary>
        /// A subclass must override this to accept pasted configuration.
        /// </summary>
        public virtual bool IsConfigTransferable(ISavedNodeState savedState) => false;

        public virtual IEnumerable<IConfigTransferable>? NeighboursForConfigPaste() => null;

        public abstract bool TriggerAutomation(Train.Train train);

        public override void Destroy()
        {
            base.Destroy();
            Context.Ctx.Deps.EventManager.InterlockingChanged -= CheckConfiguration;
            Context.Ctx.Deps.EventManager.StopListening(Context.Ctx.Deps.EventManager.LevelStarted, CheckConfigurationValid);
        }

        public override void AfterTrainEntered(Train.Train train)
        {
            throw new NotImplementedException("Should be never entered");
        }
    }
}
