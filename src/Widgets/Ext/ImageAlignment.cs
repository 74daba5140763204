namespace Widgets.Ext
{
    /// <summary>
    /// Only Stretch changes the aspect ratio; the others differ in how overflow is handled and in
    /// centre or bottom placement.
    /// </summary>
    public enum ImageAlignment
    {
        /// <summary>
        /// 铺满容器，会改变宽高比例
        /// </summary>
        Stretch,
        /// <summary>
        /// 居中，超出容器的部分会被容器裁剪
        /// </summary>
        InnerCenter,
        /// <summary>
        /// 底部居中，宽度溢出时以底部中心为原点对图像进行放大，高度溢出时以底部为中心缩小
        /// </summary>
        InnerBottom,
        /// <summary>
        /// 容器裁剪，图片在容器内部
        /// </summary>
        OuterCenter,
        /// <summary>
        /// 容器裁剪，图片在容器内部的底部，水平居中
        /// </summary>
        OuterBottom,
    }
}
