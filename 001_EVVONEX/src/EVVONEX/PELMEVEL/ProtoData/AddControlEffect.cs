/*
 * Effect registered under the proto name "add_control" that builds a UI control from a
 * ProtoControl and attaches it to a host. Execute evaluates To to find the host, either an
 * IDFControlHost or a GameObject's dfControl component, then evaluates ControlExp with
 * ControlChild to obtain the ProtoControl and instantiates it. When the context's task manager
 * runs serially, a WaitTask is queued first and completed by the instantiation callback, so later
 * serial tasks wait for the control.
 */
namespace EVVONEX.PELMEVEL.ProtoData
{
    using EVVONEX.Core.BFScript;
    using EVVONEX.Core.Serialization;
    using EVVONEX.Core.Tasks;
    using EVVONEX.Core.Values;
    using UnityEngine;

    [ProtoName("add_control")]
    public class AddControlEffect : Effect, IBFSerializable, IBFSerializablePackageID
    {
        [ProtoSchema("@to", Parse.As.Type)]
        public Expression To;
        
        [ProtoSchema("@control", Parse.As.Type)]
        public Expression ControlExp;
        [ProtoSchema(".*", Parse.As.Type)]
        public ProtoControl ControlChild;

        #region IBFSerializable

        public byte VERSION
        {
            get { return 0; }
        }

        string IBFSerializablePackageID.PackageID
        {
            get { return null; }
        }

        /// <summary>
        /// Base members are written before this effect's own members; Deserialize sends any name it
        /// does not own back to the base.
        /// </summary>
        public void Serialize(IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);

            if (this.To != null)
            {
                serializer_.SerializeMember(nameof(this.To), this.To, null, false);
            }
            if (this.ControlExp != null)
            {
                serializer_.SerializeMember(nameof(this.ControlExp), this.ControlExp, null, false);
            }
            if (this.ControlChild != null)
            {
                serializer_.SerializeMember(nameof(this.ControlChild), this.ControlChild, null, false);
            }

            return;
        }

        public void Deserialize(byte version_, string member_, object value_)
        {
            switch (member_)
            {
                case nameof(this.To):
                    this.To = (Expression) value_;
                    break;
                case nameof(this.ControlExp):
                    this.ControlExp = (Expression) value_;
                    break;
                case nameof(this.ControlChild):
                    this.ControlChild = (ProtoControl) value_;
                    break;
                default:
                    base.Deserialize(version_, member_, value_);
                    break;
            }
        }

        #endregion

        public override void Execute(IScriptInspectable context_)
        {
            base.Execute(context_);

            // The context's "control" entry is passed as the second argument of the To expression.
            object to_value =
                this.To.EvaluateAs<object>(context_, context_.ScriptGetOrDefault<dfControl>("control")).UnwrapGettable();

            var control_owner = to_value as IDFControlHost;

          
            if (control_owner == null)
            {
                var game_object = to_value as GameObject;
                if (game_object != null)
                {
                    // A plain GameObject is accepted as a host when it carries a dfControl
                    // component; one without it leaves control_owner null and leads to the
                    // exception below.
                    control_owner = game_object.GetComponent<dfControl>();
                }
            }

            if (control_owner != null)
            {
                ProtoControl control =
                    this.ControlExp.EvaluateAs<ProtoControl>(context_, this.ControlChild);
                if (control != null)
                {
                    System.Action<dfControl> callback = null;
                    ITaskManager tasker = context_.ScriptGetAs<ITaskManager>("task_manager");
                    // Only a serial task manager gets the blocking task. Otherwise callback stays
                    // null and nothing waits for instantiation to finish.
                    if (tasker != null && tasker.IsSerial)
                    {
                        WaitTask block = WaitTask.Get(this, null);
                        block.WaitForCallback = true;
                        callback = c => block.Callback();
                        tasker.Add(block);
                    }
                    control.Instantiate(control_owner, context_, callback);
                }
            }
            else if (!(this.To is OptionalExpression))
            {
                throw new System.InvalidOperationException("Unable to find 'control': " + To);
            }
        }
    }
}
