/*
 * Reactive room model holding a room's type, size and id, with the type starting at RoomType.None.
 */
using Red;
using UniRx;

namespace Network.Models
{
	public class CRoom : RContract<CRoom>
	{
		public ReactiveProperty<RoomType> Type = new ReactiveProperty<RoomType>(RoomType.None);
		public ReactiveProperty<int> Size = new ReactiveProperty<int>();
		public ReactiveProperty<int> Id = new ReactiveProperty<int>();
	}
}
