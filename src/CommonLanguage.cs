/*
 * Ten languages stored as bytes, numbered 1 to 10; zero names none.
 */
namespace MelbeTix {
	public enum CommonLanguage : byte {

		English = 1,

		French = 2,

		German = 3,

		Spanish = 4,

		Italian = 5,

		Portuguese = 6,

		Chinese = 7,

		Japanese = 8,

		Korean = 9,

		Russian = 10


	};
	
}
