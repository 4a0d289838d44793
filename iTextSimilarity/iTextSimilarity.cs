/*
 * Keeps a per-month usage tally and a list of stop words. UsageCounter holds one Item per year and
 * month. Increase bumps or creates the matching Item and sets IsModified. WriteFile saves the list
 * as a "[Statics]" header followed by "year-month=count" lines, and LoadFile rebuilds the list
 * from such a file, skipping every line not of that shape, including the header. Both file methods
 * report failure by returning false with the exception text in LastError, and clear IsModified on
 * success. WhiteList says whether an English word (ignoring case) or a single character is in its
 * fixed lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Web;
using System.Reflection.Emit;

namespace iTextSimilarity
{
    //集計	
    public class UsageCounter
    {
        public class Item
        {
            /// <summary>
            /// These defaults apply only when an Item is built without setting them; both Increase
            /// and LoadFile overwrite Year and Month.
            /// </summary>
            public int Year=2020;
		    public int Month=1;
		    public int Count;
	    };

        public List<Item> Items = new List<Item>();

        /// <summary>
        /// Set by Increase and cleared after a successful LoadFile or WriteFile; a failed load or
        /// write leaves it as it was.
        /// </summary>
        public bool IsModified = false;
	
	    string m_lastError=string.Empty;
        public string LastError
        {
            get { return m_lastError; }
        }
	
	    //アイテムを追加
	    public void Increase(int year,int month)
	    {
            Item c = null;
            // A linear search, so items created through Increase stay unique per year and month.
            // LoadFile adds lines as read, so a file with repeated keys gives duplicates, and
            // Increase then updates the first of them.
            foreach (UsageCounter.Item x in Items)
            {
                if(x.Year == year && x.Month == month)
                {
                    c=x;
                    break;
                }
            }
            if(c == null)
            {   
                //アイテムを追加
                c = new UsageCounter.Item();
                c.Year = year;
                c.Month = month;
                Items.Add(c);
            }
            c.Count++;
            IsModified=true;
	    }
	
	    //ファイルの読み込み
	    public bool LoadFile(string pathName)
        {
            char[] sep = new char[] { '=' };        //セパレータ
            char[] sep1 = new char[] { '-' };       //セパレータ
            String str = String.Empty;              //等号で区切られる

            int nrOfLines=0;                        //エラー行番号のため

            // The list is cleared before the existence check, so a missing file leaves an empty
            // tally and still returns true. A failed read keeps the items parsed before the error.
            Items.Clear();

            if(File.Exists(pathName) == false)
            {
                //エラーとしない
                return true;
            }

            System.IO.StreamReader sr = null;
            try
	        {
		        sr = new System.IO.StreamReader(pathName);
	            while((str = sr.ReadLine()) != null)
	            {
                    nrOfLines++;
                    String[] subsWords = str.Split(sep);
                    // A line such as "2021-3=7" splits into "2021-3" and "7", then into "2021" and
                    // "3"; the "[Statics]" header has no '=' and is skipped.
                    if( subsWords.Length == 2)
                    {
                        //年月は-で区切られる
                        String[] subsWords2 = subsWords[0].Split(sep1);
                        if(subsWords2.Length == 2)
                        {
                            //アイテムを追加する
                            Item item=new Item();
                            // Convert.ToInt32 throws on text that is not a number, which ends the
                            // whole load in the catch below.
                            item.Year=Convert.ToInt32(subsWords2[0]);
                            item.Month=Convert.ToInt32(subsWords2[1]);
                            item.Count=Convert.ToInt32(subsWords[1]);
                            Items.Add(item);
                        }
                    }
                }
                sr.Close();
	        }
	        catch(Exception e)
	        {
                if(sr != null)
                    sr.Close();
                // nrOfLines is still 0 only if opening the file or the first read failed, so there
                // is no line to quote; otherwise the message names the line number and text being
                // processed.
                if(nrOfLines == 0)
                    m_lastError = e.Message;
                else
                    m_lastError = "line " + nrOfLines.ToString() +": "+str + " ... "+e.Message;
                return false;
	        }
            IsModified = false;
            return true;
	    }
	
	    //ファイルを書き出す
	    public bool WriteFile(string pathName)
	    {
		    try
		    {
			    // Passing false overwrites any existing file; ASCII covers everything written,
			    // since each line holds only the header, digits, '-' and '='.
			    System.IO.StreamWriter sw = new System.IO.StreamWriter(pathName,false,System.Text.Encoding.ASCII);

			    sw.WriteLine("[Statics]");
			
                foreach(Item x in Items)
                {
					string a=string.Format("{0}-{1}={2}",x.Year,x.Month,x.Count);    
                    sw.WriteLine(a);
			    }
			    
                sw.Close();
		    }
		    catch (Exception e)
		    {
                m_lastError = e.Message;
                return false;
		    }
            IsModified = false;
            return true;
        }
    }


    //除外辞書
    public class WhiteList
    {
        //除外語辞書
        public static readonly string[] Words = {
                "a", "an", "the", "this", "that","there","those", "which", "who", "when", "what", "why", "where", "whose", "how",
                "i", "you", "he", "she", "it", "we","you","they","me","him","her","it","us","them",
                "my", "your", "his","its","our","your","their","mine","yours","his","hers","ours","theirs","myself","yourself","himself","herself","itself","ourselves","yourselves","themselves",
                "be", "am", "is", "are","was","were","been",
                "have","has","had",
                "i'm","i've","you're","you've","it's",
                "in", "on", "at", "to","into","onto","by","from","of","under","upon","into","onto","with","without","within","while","during","off","out","toward","above","across","after","against",
                "among","as","before","behind","below","beside","between","beyond","than","about",
                "although","though","besides","addition","despite","since","then","until","upon","over",
                "for","and","but","either","or","neither","nor","yet","so","however","if","other","another"
    	};


        //除外語辞書(漢字)
        public static readonly char[] Chars = {
            '我','你','妳','您','他','她','祂','牠','它','們',
            '的','這','那','麼','又','正','剛','好','於','是',
            '否','的','了','啊','啦','呀','呢','嗎'
	    };

        /// <summary>
        /// The ignoreCase argument is true, so "The" and "THE" both match "the".
        /// </summary>
        public static bool IsRedundant(string str)
        {
            foreach (string x in Words)
            {
                if(string.Compare(x, str,true) == 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// An exact comparison of single UTF-16 code units against Chars.
        /// </summary>
        public static bool IsRedundant(char ch)
        {
            foreach (char x in Chars)
            {
                if(ch == x)
                    return true;
            }
            return false;
        }
    }
}
