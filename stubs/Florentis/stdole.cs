// STAND-IN for the OLE font interface that the signature pad SDK hands out: only the member used.
namespace stdole
{
	public interface IFontDisp
	{
		decimal Size { get; set; }
	}
}
