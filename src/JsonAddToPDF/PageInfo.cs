/*
 * Plain data holders filled from parsed JSON. A PageInfo pairs a zero-based page index with groups
 * of StructDataInfo, and each group carries a user name, a send time, coloured lines with their
 * points, and text entries with position, size and time.
 */
using System.Collections.Generic;

public class PointInfo
{
    public float x;
    public float y;
}

public class StructLineInfo
{
    public byte R;
    public byte G;
    public byte B;
    public float Linewidth;
    public int PointNum;
    public List<PointInfo> point;
    public byte iseraser;
}

public class StructTextInfo
{
    public byte R;
    public byte G;
    public byte B;
    public float X;
    public float Y;
    public int Size;
    public int nWidth;
    public int nHeight;
    public byte Isbold;
    public string StrText;
    public string time;
}
public class StructDataInfo
{
    public string userName;
    public string sendtime;
    public List<StructLineInfo> LineInfo;
    public List<StructTextInfo> TextInFo;

}

public class PageInfo
{
    public int PageIndex;
    public List<StructDataInfo> DataInfo;
}
