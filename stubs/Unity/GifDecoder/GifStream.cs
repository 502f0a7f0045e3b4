/*
 * Stand-in for ThreeDISevenZeroR.UnityGifDecoder.GifStream: a token reader over GIF bytes (Header,
 * then one Image per frame, then EndOfFile) that hands the decoding and frame compositing on to
 * SkiaSharp's SKCodec. Comments are not surfaced (SKCodec does not expose them).
 */
using System;
using System.IO;
using SkiaSharp;
using ThreeDISevenZeroR.UnityGifDecoder.Model;
using UnityEngine;

namespace ThreeDISevenZeroR.UnityGifDecoder
{
    public class GifStream : IDisposable
    {
        public enum Token
        {
            Header,
            Image,
            Comment,
            EndOfFile
        }

        private readonly SKCodec codec;
        private readonly SKCodecFrameInfo[] frameInfo;
        private readonly int frameCount;
        private SKBitmap canvas;
        private int canvasFrame = -1; // the frame whose composited pixels the canvas holds
        private int nextFrame;

        public Token CurrentToken { get; private set; }
        public bool HasMoreData { get { return CurrentToken != Token.EndOfFile; } }
        public GifHeader Header { get; }

        public GifStream(byte[] bytes)
        {
            if (bytes == null || bytes.Length == 0) throw new ArgumentException("GIF data is empty");
            codec = SKCodec.Create(new SKMemoryStream(bytes));
            if (codec == null || codec.EncodedFormat != SKEncodedImageFormat.Gif)
            {
                codec?.Dispose();
                throw new InvalidDataException("Data is not a GIF image");
            }
            Header = new GifHeader { width = codec.Info.Width, height = codec.Info.Height };
            frameInfo = codec.FrameInfo;
            frameCount = Math.Max(1, codec.FrameCount);
            CurrentToken = Token.Header;
        }

        // The next frame composited onto the full canvas, bottom row first.
        public Model.GifImage ReadImage()
        {
            if (CurrentToken != Token.Image) throw new InvalidOperationException("Current token is " + CurrentToken + ", not Image");
            int index = nextFrame;
            SKImageInfo info = new SKImageInfo(Header.width, Header.height, SKColorType.Rgba8888, SKAlphaType.Unpremul);
            if (canvas == null) canvas = new SKBitmap(info);

            // Build on the previous frame when SkiaSharp accepts it as the prior frame; otherwise
            // start from a clear canvas and let SkiaSharp decode the frames this one depends on.
            int required = index < frameInfo.Length ? frameInfo[index].RequiredFrame : -1;
            bool usePrior = required >= 0 && canvasFrame == index - 1
                && frameInfo[index - 1].DisposalMethod != SKCodecAnimationDisposalMethod.RestorePrevious;
            if (!usePrior) canvas.Erase(SKColors.Transparent);
            SKCodecOptions options = usePrior ? new SKCodecOptions(index, index - 1) : new SKCodecOptions(index);
            SKCodecResult result = codec.GetPixels(info, canvas.GetPixels(), options);
            if (result != SKCodecResult.Success && result != SKCodecResult.IncompleteInput)
            {
                canvasFrame = -1;
                throw new InvalidDataException("GIF frame " + index + " cannot be decoded (" + result + ")");
            }
            canvasFrame = index;
            Advance();

            int durationMs = index < frameInfo.Length ? frameInfo[index].Duration : 0;
            return new Model.GifImage(ImageCodec.ToColors(canvas), durationMs);
        }

        public string ReadComment()
        {
            if (CurrentToken != Token.Comment) throw new InvalidOperationException("Current token is " + CurrentToken + ", not Comment");
            Advance();
            return "";
        }

        public void SkipToken()
        {
            switch (CurrentToken)
            {
                case Token.Header:
                    CurrentToken = Token.Image;
                    break;
                case Token.EndOfFile:
                    break;
                default:
                    Advance();
                    break;
            }
        }

        private void Advance()
        {
            if (CurrentToken == Token.Image) nextFrame++;
            CurrentToken = nextFrame < frameCount ? Token.Image : Token.EndOfFile;
        }

        public void Dispose()
        {
            canvas?.Dispose();
            canvas = null;
            codec.Dispose();
        }
    }
}
