/*
 * Combines the inverse-wavelet and multi-resolution data contracts and adds one getCodeBlock
 * lookup returning a DecLyrdCBlk.
 */
using CSJ2K.j2k.wavelet;
using CSJ2K.j2k.wavelet.synthesis;

namespace CSJ2K.j2k.entropy.decoder
{
	internal interface CodedCBlkDataSrcDec : InvWTData, MultiResImgData
	{
		DecLyrdCBlk getCodeBlock(int c, int m, int n, SubbandSyn sb, int fl, int nl, DecLyrdCBlk ccb);
	}
}
