/*
 * Tracks one photo by local file path and remote id. HasPhoto is recomputed by both setters and by
 * the constructor, which assigns the path through its property.
 */
using Newtonsoft.Json;

namespace GalveTor
{
	public class Photo : BaseBindableObject
	{
		public Photo(string localPath)
		{
			LocalFilePath = localPath;
		}

		string _LocalFilePath;
		public string LocalFilePath {
			get
			{
				return _LocalFilePath;
			}
			set
			{
				SetField(ref _LocalFilePath, value);
				updateHasPhoto();
			}
		}

		string _RemoteId;
		[JsonProperty("id")]
		public string RemoteId
		{
			get { return _RemoteId;  }
			set { SetField(ref _RemoteId, value); updateHasPhoto(); }
		}

		bool _HasPhoto;
		[JsonIgnore]
		public bool HasPhoto
		{
			get { return _HasPhoto; }
			set { SetField(ref _HasPhoto, value); }
		}

		private void updateHasPhoto()
		{
			// Only null counts as missing, so an empty path or id still gives true.
			HasPhoto = LocalFilePath != null || RemoteId != null;
		}
	}
}
