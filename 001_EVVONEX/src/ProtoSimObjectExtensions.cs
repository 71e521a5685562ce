/*
 * Extension helpers that read a proto's display name, description or image from its params. Each
 * passes the matching UX field as the fallback, or null when the proto has no UX.
 */
using EVVONEX.Hammer;
using EVVONEX.PELMEVEL.RPG;

public static class ProtoSimObjectExtensions {

    public static string GetDisplayName(this ProtoSimObject proto_, string default_ = null) {
        // default_ applies only to a null proto, not to a missing param.
        if(proto_ == null) { return default_; }
        return proto_.Param<string>("display_name", Hammer.UX.Context, proto_.UX != null ? proto_.UX.FriendlyName : null);
    }
    public static string GetDisplayDescription(this ProtoSimObject proto_, string default_ = null) {
        return proto_ == null ? default_ : proto_.Param<string>("display_description", Hammer.UX.Context, proto_.UX != null ? proto_.UX.Description : null);
    }

    public static string GetDisplayImage(this ProtoSimObject proto_, string default_ = null) {
        return proto_ == null ? default_ : proto_.Param<string>("display_image", Hammer.UX.Context, proto_.UX != null ? proto_.UX.Icon : null);
    }
}
