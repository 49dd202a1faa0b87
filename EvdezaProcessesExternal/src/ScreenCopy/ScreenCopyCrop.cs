/*
 * Immutable crop area for the mirrored screen: two sizes plus an offset. ScreenCopyProcessLauncher
 * writes it as --crop SizeX:SizeY:OffsetX:OffsetY, so 800, 600, 0 and 100 give --crop
 * 800:600:0:100. Two crops are equal when all four numbers match.
 */
namespace Evdeza.Processes.External.ScreenCopy
{
	//====================================================================================================
	public class ScreenCopyCrop
	{
		//--------------------------------------------------
		// Properties:

		public int SizeX { get; }

		public int SizeY { get; }

		public int OffsetX { get; }

		public int OffsetY { get; }

		//--------------------------------------------------
		// Builders:

		public ScreenCopyCrop(int pSizeX, int pSizeY, int pOffsetX, int pOffsetY)
		{
			this.SizeX = pSizeX;
			this.SizeY = pSizeY;
			
			this.OffsetX = pOffsetX;
			this.OffsetY = pOffsetY;
		}

		//--------------------------------------------------
		// Operator overloads:

		public override bool Equals(object pOther)
		{
			return pOther is ScreenCopyCrop otherCrop && this.SizeX == otherCrop.SizeX && this.SizeY == otherCrop.SizeY && this.OffsetX == otherCrop.OffsetX && this.OffsetY == otherCrop.OffsetY;
		}
		public override int GetHashCode()
		{
			return System.HashCode.Combine(this.SizeX, this.SizeY, this.OffsetX, this.OffsetY);
		}

		public static bool operator == (ScreenCopyCrop pCropA, ScreenCopyCrop pCropB)
		{
			// object.Equals handles references and nulls first, so two null crops are equal and a
			// null never reaches the Equals override.
			return object.Equals(pCropA, pCropB);
		}
		
		public static bool operator != (ScreenCopyCrop pCropA, ScreenCopyCrop pCropB)
		{
			return !(pCropA == pCropB);
		}
		
		//--------------------------------------------------
	}
}
