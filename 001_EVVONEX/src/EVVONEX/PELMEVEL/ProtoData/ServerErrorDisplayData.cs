using EVVONEX.Core.Localization;

namespace EVVONEX.PELMEVEL.ProtoData {
	/// <summary>
	/// The title and body an error box shows for a server error, as ProtoServerError resolves them.
	/// </summary>
	public struct ServerErrorDisplayData {
		public static readonly ServerErrorDisplayData Empty = new ServerErrorDisplayData();

		public LocalizedString Title;
		public LocalizedString Body;

		public bool SpecifiesAnyData {
			get { return !Title.IsNullOrEmpty() || !Body.IsNullOrEmpty(); }
		}

		/// <summary>
		/// This entry's texts win (they come from the more specific, nested entry); the other's
		/// fill what this one leaves empty.
		/// </summary>
		public ServerErrorDisplayData Merge(ServerErrorDisplayData other_) {
			return new ServerErrorDisplayData {
				Title = Title.IsNullOrEmpty() ? other_.Title : Title,
				Body = Body.IsNullOrEmpty() ? other_.Body : Body,
			};
		}
	}
}
