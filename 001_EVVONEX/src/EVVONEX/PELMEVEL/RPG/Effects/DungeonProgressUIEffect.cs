/*
 * Drives the dungeon progress bar from script. In this order, it can jump to a room, animate
 * toward a new progress value, and show or hide the bar. Each step runs only when its expression
 * field is set, so a tag with just @show changes visibility without touching progress. All four
 * expressions are evaluated first, but the value of an unset field is never used. Serialize and
 * Deserialize round-trip the four members by name and skip nulls.
 */
using System;
using EVVONEX.Core;
using EVVONEX.Core.Events;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL;
using EVVONEX.Core.Math;
using EVVONEX.Core.BFScript;
using EVVONEX.PELMEVEL.ProtoData;

namespace EVVONEX.PELMEVEL.RPG.Effects
{
    [ProtoName("dungeon_progress_ui")]
    public class DungeonProgressUIEffect : Effect, IBFSerializable, IBFSerializablePackageID
    {
        [ProtoSchema("@show", Parse.As.Type)]
        public Expression Show;

        [ProtoSchema("@set_progress", Parse.As.Type)]
        public Expression SetProgress;

        [ProtoSchema("@advance_to", Parse.As.Type)]
        public Expression AdvanceTo;

        [ProtoSchema("@duration", Parse.As.Type)]
        public Expression Duration;

        public byte VERSION
        {
            get { return 0; }
        }

        string IBFSerializablePackageID.PackageID
        {
            get { return null; }
        }

        public void Serialize(EVVONEX.Core.Serialization.IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);
            if (Show != null)
                serializer_.SerializeMember("Show", Show);
            if (SetProgress != null)
                serializer_.SerializeMember("SetProgress", SetProgress);
            if (AdvanceTo != null)
                serializer_.SerializeMember("AdvanceTo", AdvanceTo);
            if (Duration != null)
                serializer_.SerializeMember("Duration", Duration);
        }

        public void Deserialize(byte version_, string member_, object value_)
        {
            switch (member_)
            {
                case "Show":
                    Show = (Expression)value_;
                    break;
                case "SetProgress":
                    SetProgress = (Expression)value_;
                    break;
                case "AdvanceTo":
                    AdvanceTo = (Expression)value_;
                    break;
                case "Duration":
                    Duration = (Expression)value_;
                    break;
                default:
                    base.Deserialize(version_, member_, value_);
                    break;
            }

        }

        public override void Execute(IScriptInspectable context_)
        {
            base.Execute(context_);

            var show = Show.EvaluateAs(context_, false);
            // -1 is only the evaluation fallback; SetCurrentRoom is reached only when SetProgress
            // is set.
            var currentProgess = SetProgress.EvaluateAs(context_, -1);
            // Falls back to the bar's current progress when AdvanceTo yields no value.
            var newProgress = AdvanceTo.EvaluateAs(context_, ProgressBar.CurrentProgress);

            // Converts the TimeSpan to seconds, falling back to a zero span. For example, a 1.5 s
            // span gives 1.5, which is cast to float for AdvanceOnShow.
            var duration = Duration.EvaluateAs(context_, new TimeSpan()).TotalSeconds;

            // The room is set before AdvanceOnShow, so a tag that sets both applies the jump
            // first.
            if (SetProgress != null)
            {
                ProgressBar.SetCurrentRoom(currentProgess);
            }

            if (AdvanceTo != null)
            {
                ProgressBar.AdvanceOnShow(newProgress, (float)duration);
            }

            // When Show is unset, visibility is left unchanged; when it is set, a false value
            // hides the bar.
            if (Show != null)
            {
                if (show)
                {
                    ProgressBar.Show();
                }
                else
                {
                    ProgressBar.Hide(false);
                }
            }
        }
    }
}
