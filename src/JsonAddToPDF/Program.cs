/*
 * Overlays strokes and text, given as a JSON string, onto the pages of an existing PDF and writes
 * the result to a new file. Main passes the JSON to GetJsonData, which parses it into the static
 * m_Page list. DrawPDF then reads that list, so GetJsonData has to run first. DrawPDF copies each
 * source page unchanged and draws the matching page's lines and text on top, scaling the stored
 * coordinates to the page size.
 */
using System;
using System.Collections.Generic;
using System.IO;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace JsonAddToPDF
{
    class Program
    {
        /// <summary>
        /// Shared state between the two steps: GetJsonData appends to it and DrawPDF reads it.
        /// Nothing clears it, so entries build up across repeated calls.
        /// </summary>
        static List<PageInfo> m_Page = new List<PageInfo>();
        /// <summary>
        /// Reads openPDF and writes an overlaid copy to WritePDF. Any exception is caught and
        /// printed to standard error, so the caller sees no failure and the output file may be left
        /// unfinished.
        /// </summary>
        public static void  DrawPDF(string openPDF, string WritePDF)
        {
            
            try
            {
                PdfReader reader = new PdfReader(openPDF);
                int n = reader.NumberOfPages;
                // Only the size of source page 1 is read, and NewPage keeps this size for every
                // later output page.
                Rectangle rec = reader.GetPageSize(1);//当p文件不统一的时候要循环放进来
                Document document = new Document(rec);
                PdfWriter writer = PdfWriter.GetInstance(document, new FileStream(WritePDF, FileMode.Create));
                document.Open();
                PdfContentByte cb = writer.DirectContent;
                // Reader pages are numbered from 1, while PageIndex in m_Page starts at 0, so page
                // i matches PageIndex i - 1.
                for (int i = 1; i <= n; i++)
                {
                    document.NewPage();
                    PdfImportedPage page = writer.GetImportedPage(reader, i);//获取第i页的pdf  
                    // Identity transform at the origin, so the imported page sits exactly as in
                    // the source and the overlays share its coordinate space.
                    cb.AddTemplate(page, 1, 0, 0, 1, 0, 0);//将pdf内容添加到pdfconb中  

                        for (int k = 0; k < m_Page.Count; k++)
                        {
                            // Only the first m_Page entry whose PageIndex equals this page is
                            // drawn, because the break below ends the search.
                            if (m_Page[k].PageIndex == i - 1)
                            {
                                for (int j = 0; j < m_Page[k].DataInfo.Count; j++)
                                {
                                    for (int m = 0; m < m_Page[k].DataInfo[j].LineInfo.Count; m++)
                                    {
                                        cb.SetRgbColorStroke(m_Page[k].DataInfo[j].LineInfo[m].R, m_Page[k].DataInfo[j].LineInfo[m].G, m_Page[k].DataInfo[j].LineInfo[m].B); //设置线条颜色
                                        cb.SetLineWidth(m_Page[k].DataInfo[j].LineInfo[m].Linewidth); //设置线宽
                                        // Draws one segment for each pair of consecutive points,
                                        // starting at index 1. A line with PointNum of 0 or 1
                                        // draws no segment, but Stroke still runs.
                                        for (int n1 = 1; n1 < m_Page[k].DataInfo[j].LineInfo[m].PointNum; n1++)
                                        {
                                            // Stored x is scaled by page width / 1024 and y by
                                            // page height / 1448. y is subtracted from the height
                                            // because PDF y grows upward. Example: on a 595 x 842
                                            // page, point (512, 724) maps to x = 297.5 and y = 842
                                            // - 421 = 421.
                                            float x = m_Page[k].DataInfo[j].LineInfo[m].point[n1 - 1].x * page.Width / 1024;
                                            float y = page.Height - m_Page[k].DataInfo[j].LineInfo[m].point[n1 - 1].y * page.Height / (1448);
                                            cb.MoveTo(x, y);
                                            float x1 = m_Page[k].DataInfo[j].LineInfo[m].point[n1].x * page.Width / 1024;
                                            float y1 = page.Height - m_Page[k].DataInfo[j].LineInfo[m].point[n1].y * page.Height / (1448);
                                            cb.LineTo(x1, y1);
                                        }
                                        cb.Stroke(); //关闭
                                    }
                                    // One text block per data group, and every text item in the
                                    // group uses the same font.
                                    cb.BeginText();//开始写文本  
                                    // The font file comes from the FONT_PATH environment variable,
                                    // or else the fixed Windows path. IDENTITY_H encoding lets it
                                    // render Unicode text such as Chinese. A missing font file
                                    // throws into the catch below.
                                    BaseFont bf = BaseFont.CreateFont(Environment.GetEnvironmentVariable("FONT_PATH") ?? @"C:/Windows/Fonts/STZHONGS.TTF",
                                    BaseFont.IDENTITY_H, false);//使用系统字体 字体路径需要自己修改成该电脑的 字体路径
                                
                                    for (int h = 0; h < m_Page[k].DataInfo[j].TextInFo.Count; h++)
                                    {
                                        cb.SetRgbColorFill(m_Page[k].DataInfo[j].TextInFo[h].R, m_Page[k].DataInfo[j].TextInFo[h].G, m_Page[k].DataInfo[j].TextInFo[h].B); //设置线条颜色
                                        // Size / 2 is integer division, so a size of 25 gives 12.
                                        cb.SetFontAndSize(bf, m_Page[k].DataInfo[j].TextInFo[h].Size / 2);//设置字体类型和大小  
                                        float X = m_Page[k].DataInfo[j].TextInFo[h].X * page.Width / 1024;
                                        // Same scaling and flip as the line points, applied to the
                                        // text's start position.
                                        float Y = page.Height - m_Page[k].DataInfo[j].TextInFo[h].Y * page.Height / (1448);
                                        string StrText = m_Page[k].DataInfo[j].TextInFo[h].StrText;
                                        cb.ShowTextAligned(0, StrText, X, Y, 0);  //导出文件的值
                                        // A second caption follows each text item: the group's
                                        // user name, a space, and that item's time.
                                        StrText = m_Page[k].DataInfo[j].userName;
                                        StrText = StrText + " "+ m_Page[k].DataInfo[j].TextInFo[h].time;
                                        // The caption is placed at a fixed horizontal position of
                                        // 450/1024 of the page width (about 261.5 on a 595-wide
                                        // page). It sits 10 units below the text's baseline,
                                        // whatever the text's own X is.
                                        X = 450 * page.Width / 1024;
                                        Y -= 10;
                                        cb.ShowTextAligned(0, StrText, X, Y, 0);//用户名+时间
                                    }
                                    cb.EndText();//结束写文本  
                                }
                                break;
                            }

                        }

                }
                // Closing flushes the file. It is skipped when an exception is thrown above, since
                // it sits inside the try.
                document.Close();//关闭document  
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                Console.Error.WriteLine(ex.StackTrace);
            }
    }


        /// <summary>
        /// Parses the JSON text itself, not a file path. The input is an array of pages, and one
        /// PageInfo per page is appended to m_Page. Nothing is caught here, so malformed JSON, a
        /// missing key or an unparsable number throws out through Main.
        /// </summary>
        public static void  GetJsonData(string JsonData)
        {
            JArray array = (JArray)JsonConvert.DeserializeObject(JsonData);

            int Page = array.Count;
            for (int i = 0; i < Page; i++)
            {
                PageInfo page = new PageInfo();
                page.DataInfo = new List<StructDataInfo>();
                page.PageIndex = Int32.Parse(array[i]["page"].ToString());
                // Each nested array is turned back into JSON text with ToString and then parsed
                // again into its own JArray.
                String process =   array[i]["processes"].ToString();
                JArray processes = (JArray)JsonConvert.DeserializeObject(process);
                // When processes parses to null, the page is skipped entirely and no PageInfo is
                // added for it.
                if (processes == null)
                {
                    continue;
                }
                int num = processes.Count;
                for (int j = 0; j < num; j++)
                {
                    StructDataInfo DataInfo = new StructDataInfo();
                    DataInfo.LineInfo = new List<StructLineInfo>();
                    DataInfo.TextInFo = new List<StructTextInfo>();
                    DataInfo.userName = processes[j]["username"].ToString();
                    DataInfo.sendtime = processes[j]["sendtime"].ToString();
                    String datas = processes[j]["datas"].ToString();
                    JArray data = (JArray)JsonConvert.DeserializeObject(datas);
                    for (int k = 0; k < data.Count; k++)
                    {
                        // Entries whose type is neither "line" nor "text" are ignored. The
                        // comparison is case-sensitive.
                        String type = data[k]["type"].ToString();
                        if (type.CompareTo("line") == 0)
                        {
                            StructLineInfo LineInfo = new StructLineInfo();
                            LineInfo.Linewidth = float.Parse(data[k]["width"].ToString());
                            LineInfo.R = Byte.Parse(data[k]["red"].ToString());
                            LineInfo.G = Byte.Parse(data[k]["green"].ToString());
                            LineInfo.B = Byte.Parse(data[k]["blue"].ToString());
                            LineInfo.iseraser  = Byte.Parse(data[k]["iseraser"].ToString());
                            String points = data[k]["points"].ToString();
                            JArray point = (JArray)JsonConvert.DeserializeObject(points);
                            // PointNum is set from the array length, and DrawPDF uses it as the
                            // loop bound over point.
                            LineInfo.PointNum = point.Count;
                            LineInfo.point = new List<PointInfo>();
                            for(int m = 0; m < point.Count; m++)
                            {
                                PointInfo pointinfo = new PointInfo();
                                // cx and cy are stored unscaled. DrawPDF divides them by 1024 and
                                // 1448 of the page size.
                                pointinfo.x = float.Parse(point[m]["cx"].ToString());
                                pointinfo.y = float.Parse(point[m]["cy"].ToString());
                                LineInfo.point.Add(pointinfo);
                            }
                            DataInfo.LineInfo.Add(LineInfo);
                        }
                        else if (type.CompareTo("text") == 0)
                        {
                           StructTextInfo TextInfo = new StructTextInfo();
                            TextInfo.R = Byte.Parse(data[k]["red"].ToString());
                            TextInfo.G = Byte.Parse(data[k]["green"].ToString());
                            TextInfo.B = Byte.Parse(data[k]["blue"].ToString());
                            TextInfo.X = float.Parse(data[k]["startX"].ToString());
                            TextInfo.Y = float.Parse(data[k]["startY"].ToString());
                            TextInfo.nWidth = Int32.Parse(data[k]["width"].ToString());
                            TextInfo.nHeight = Int32.Parse(data[k]["height"].ToString());
                            // size is stored as given, and DrawPDF halves it when it sets the
                            // font.
                            TextInfo.Size = Int32.Parse(data[k]["size"].ToString());
                            TextInfo.Isbold = Byte.Parse(data[k]["isbold"].ToString());
                            TextInfo.StrText = data[k]["text"].ToString();
                            TextInfo.time = data[k]["time"].ToString();
                            DataInfo.TextInFo.Add(TextInfo);
                        }

                    }
                    page.DataInfo.Add(DataInfo);
                }
                m_Page.Add(page);
            }
        }
        static void Main(string[] args)
        {
            
            // Expects three arguments in order: the JSON text, the source PDF path and the output
            // PDF path. Fewer than three throws IndexOutOfRangeException before any work starts.
            string JsonData = args[0];
            string PDFName = args[1];
            string WritePDFName = args[2];
            // Parsing must come first because DrawPDF draws only what is already in m_Page.
            GetJsonData(JsonData);
            DrawPDF(PDFName, WritePDFName);

        }
    }
}
