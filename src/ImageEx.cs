/*
 * Resizes images with GDI+: Resize draws a source rectangle into a new bitmap of the destination
 * size, and the other two methods work out that rectangle and size. ResizeCropExcess takes a
 * centered region with the destination's aspect ratio, and ResizeProportional scales the whole
 * image to fit inside a box.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

public static class ImageEx
{
	public static Image ResizeCropExcess(this Image img, int dstWidth, int dstHeight)
	{

		// crop source image to destination aspect ration
		// no distortion

		double srcr = (double)img.Width / (double)img.Height;
		double dstr = (double)dstWidth / (double)dstHeight;
		int srcX, srcY, srcW, srcH;
		if (srcr < dstr)
		{
			// crop top & bottom
			srcH = dstHeight * img.Width / dstWidth;
			srcY = (img.Height - srcH) / 2;
			srcW = img.Width;
			srcX = 0;
		}
		else
		{
			// crop left & right
			srcW = dstWidth * img.Height / dstHeight;
			srcX = (img.Width - srcW) / 2;
			srcH = img.Height;
			srcY = 0;
		}
		return img.Resize(srcX, srcY, srcW, srcH, dstWidth, dstHeight);
	}

	public static Image Resize(this Image img, int srcX, int srcY, int srcWidth, int srcHeight, int dstWidth, int dstHeight)
	{

		// The caller owns this new bitmap; the source image is left undisposed.
		Bitmap result = new Bitmap(dstWidth, dstHeight);
		using (var g = Graphics.FromImage(result))
		{

			g.InterpolationMode = InterpolationMode.HighQualityBicubic;
			g.CompositingMode = CompositingMode.SourceCopy;
			g.CompositingQuality = CompositingQuality.HighQuality;
			g.PixelOffsetMode = PixelOffsetMode.HighQuality;
			using (var wrapMode = new ImageAttributes())
			{
				// Flipped tiling makes edge samples read mirrored pixels instead of blending in
				// transparent ones at the borders.
				wrapMode.SetWrapMode(WrapMode.TileFlipXY);

				var destRect = new Rectangle(0, 0, dstWidth, dstHeight);
				g.DrawImage(img, destRect, srcX, srcY, srcWidth, srcHeight, GraphicsUnit.Pixel, wrapMode);
				return result;
			}
		}
	}

	// shrinks keeping proportions
	public static Image ResizeProportional(this Image img, int width, int height, bool enlarge = false)
	{

		// check aspect rations
		double f1 = (double)img.Width / (double)width;
		double f2 = (double)img.Height / (double)height;
		// The larger ratio wins so that both sides fit: 800x600 into 200x200 gives f1 = 4, f2 = 3,
		// f = 4 and a 200x150 result. Below 1 without enlarge, the input instance itself comes
		// back, not a copy.
		double f = Math.Max(f1, f2);
		if (f < 1 && !enlarge)
			return img;	// less than both dimensions - don't enlarge

		return img.Resize(0, 0, img.Width, img.Height, (int)Math.Round((double)img.Width / f), (int)Math.Round((double)img.Height / f));
	}
}
