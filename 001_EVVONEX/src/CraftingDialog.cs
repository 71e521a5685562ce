/*
 * Fills the crafting list in one of two modes. In Evos mode there is one entry each for evos and
 * celestials, and each entry pushes CombineEvoDialog with its type. In the other mode there are
 * two rows showing the chosen rune slot and category, with no click action.
 */
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.RPG;

/// <summary>
/// Crafting: combining evos or celestials (each opens the combine screen), or crafting runes of a
/// slot and category.
/// </summary>
public class CraftingDialog : ListDialog
{
    public enum CraftState { Evos, Runes }

    public class SetupState
    {
        public CraftState InitialCraftState;
        public RuneSlot InitialRuneSlot;
        public ProtoUX InitialCategory;
    }

    protected override void Fill(object state_)
    {
        GuiHelper.SetText(TitleLabel, RPGData.LocString("crafting"));
        // A missing or foreign state is treated as a default SetupState, and its first enum value,
        // Evos, picks evo mode.
        var state = state_ as SetupState ?? new SetupState();
        if (state.InitialCraftState == CraftState.Evos)
        {
            AddItem("Evos", CombineEvoDialog.Type.Evos.ToString(), () => PushCombine(CombineEvoDialog.Type.Evos));
            AddItem("Celestials", CombineEvoDialog.Type.Celestials.ToString(), () => PushCombine(CombineEvoDialog.Type.Celestials));
        }
        else
        {
            // A missing slot or category shows as an empty row.
            AddItem("RuneSlot", state.InitialRuneSlot != null ? state.InitialRuneSlot.Name : string.Empty);
            AddItem("RuneCategory", state.InitialCategory != null ? (string)state.InitialCategory.FriendlyName : string.Empty);
        }
    }

    void PushCombine(CombineEvoDialog.Type type_)
    {
        UIManager.Instance.PushDialog<CombineEvoDialog>(new CombineEvoDialog.SetupState { initialType = type_ });
    }
}
