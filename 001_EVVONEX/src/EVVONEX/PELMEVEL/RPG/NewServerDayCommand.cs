using System;

using UnityEngine;



namespace EVVONEX.PELMEVEL.RPG
{
    public class NewServerDayCommand : NewDayCommand, Core.Serialization.IBFSerializable, Core.Serialization.IBFSerializablePackageID
    {
        public NewServerDayCommand() {
        }

        /// <summary>
        /// A null updateTo_ schedules from Now plus the time remaining in the server day. Otherwise
        /// the schedule starts from midnight of the updateTo_ date.
        /// </summary>
        private NewServerDayCommand(RPGSim sim_, DateTime? updateTo_ = null)
        {
            if (updateTo_ == null)
            {
                // Enqueued at the reset boundary already, or we are loading an old savegame.
                Time = sim_.Now + sim_.ServerDayRemaining;
            }
            else
            {
                // We were enqueued in the past and are being updated to now. Since, we might
                // have missed several resets, use the reset time implied by the server day,

                // reset to 0:00 on the next server day.
                Time = updateTo_.Value.Date;
            }
            // Step forward whole days until Time is not before Now. Without this, a past reset
            // time would schedule the command in the past. For example, if Time is 0:00 on day 1
            // and Now is day 3 at 10:00, it ends at 0:00 on day 4.
            while (Time < sim_.Now)
            {
                Time += TimeSpan.FromDays(1f);
            }
            // Delta is how many server days this firing advances. It can be more than one after
            // catching up on missed resets.
            Delta = sim_.ServerDay(Time) - sim_.CurrentServerDay;
        }

        /// <summary>
        /// 序列化/反序列化版本
        /// </summary>
        public byte VERSION
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// 框架包ID
        /// </summary>
        string Core.Serialization.IBFSerializablePackageID.PackageID
        {
            get
            {
                return null;
            }
        }

        protected override string Name
        {
            get { return "new_server_day"; }
        }

        protected override Core.Weak.WeakEvent Event(RPGSim sim_)
        {
            return sim_.BindableServerDay.OnChange;
        }

        protected override NewDayCommand Create(RPGSim sim_, DateTime? updateTo_ = null)
        {
            return new NewServerDayCommand(sim_, updateTo_);
        }

        /// <summary>
        /// 游戏时间
        /// 重定向
        /// </summary>
        public static void ConditionallyReschedule(RPGSim sim_, DateTime updateTo_)
        {
            // The factory lambda reaches the private constructor, which the generic base helper
            // cannot call on its own.
            NewDayCommand.ConditionallyReschdule<NewServerDayCommand>(sim_, updateTo_,
                (s, t) => new NewServerDayCommand(s, t)
            );
        }
    }
}
