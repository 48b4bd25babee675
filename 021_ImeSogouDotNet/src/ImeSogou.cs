/*
 * Wraps a native input-method library from ISogou.dll through P/Invoke. Initialize must be called
 * with a config folder before any query, and Dispose ends the session through UnInitSogo.
 * Candidate and association queries pass pinyin, plus preceding hanzi for associations, to the
 * library. The library returns strings shaped "hanzi--pinyin", which are split at the first "--"
 * into dictionary keys and values. validPY works apart from the library: it reformats typed
 * pinyin, inserting apostrophe separators by checking the text against the reg syllable list.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Collections.Generic;

namespace ImeSogouDotNet
{

    public class ImeSogou : IDisposable
    {

        public enum e_imeConvertType
        {
            c_Pinyin = 0,
        };

        #region DLL methods and initialization/disposal
        /// <summary>
        /// The path is copied into a StringBuilder so it is marshalled as a writable UTF-16 buffer,
        /// matching CharSet.Unicode.
        /// </summary>
        [DllImport("ISogou.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int InitSogo(StringBuilder strIniPath);

        [DllImport("ISogou.dll")]
        private static extern int UnInitSogo();

        /// <summary>
        /// The native SAFEARRAY of BSTR is marshalled into a managed string array; the callers
        /// expect each element to be shaped "hanzi--pinyin".
        /// </summary>
        [DllImport("ISogou.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)]
        private static extern string[] GetListByPY(StringBuilder strPY, int page, int size);

        [DllImport("ISogou.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)]
        private static extern string[] GetAssociate(StringBuilder p_pCandStr, StringBuilder p_pyStr, int p_CandCount, int size);

        [DllImport("ISogou.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int LearnWord(StringBuilder strHan, StringBuilder strPy, int len);

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only an explicit Dispose call passes true, so UnInitSogo runs from Dispose and not from
        /// the finalizer.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (disposing)
            {
                UnIniImeSogo();
            }
        }

        ~ImeSogou()
        {
            Dispose(false);
        }

        /// <summary>
        /// Returns the text after the first "--", e.g. "中国--zhong'guo" gives i = 2 and returns
        /// "zhong'guo". With no "--", i is -1 and everything but the first character is returned.
        /// </summary>
        private string GetPy(string strCandy)
        {
            int i = strCandy.IndexOf("--");
            return strCandy.Substring(i + 2, strCandy.Length - (i + 2));
        }

        /// <summary>
        /// Returns the text before the first "--". With no "--", Substring(0, -1) throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private string GetHan(string strCandy)
        {
            int i = strCandy.IndexOf("--");
            return strCandy.Substring(0, i);
        }

        /// <summary>
        /// The index of "--" equals the length of the hanzi part, or -1 when there is no separator.
        /// </summary>
        private int GetHancount(string strCandy)
        {
            return strCandy.IndexOf("--");
        }

        /// <summary>
        /// The native result code is returned unchanged; the library must be initialized before the
        /// query methods are called.
        /// </summary>
        public int Initialize(string configFolderPath)
        {
            StringBuilder strIniPath = new StringBuilder();
            strIniPath.Append(configFolderPath);
            return InitSogo(strIniPath);
        }

        private int UnIniImeSogo()
        {
            return UnInitSogo();
        }

        #endregion

        #region Member methods

        /// <summary>
        /// The arguments reach the native call as (page, pageSize), the reverse of this method's
        /// order. Null entries are skipped, and an empty array gives an empty dictionary. Two
        /// candidates with the same hanzi make Dictionary.Add throw ArgumentException.
        /// </summary>
        public Dictionary<string, string> GetCandidateList(string pinyin, int pageSize, int page)
        {
            Dictionary<string, string> dicQueryResults = new Dictionary<string, string>();

            StringBuilder strPY = new StringBuilder();
            strPY.Append(pinyin);

            string[] candyList = GetListByPY(strPY, page, pageSize);
            if (candyList.Length == 0) return dicQueryResults;

            string pinyin2, hanzi;
            foreach (string s in candyList)
            {
                if (s != null)
                {
                    hanzi = GetHan(s);
                    pinyin2 = GetPy(s);
                    dicQueryResults.Add(hanzi, pinyin2);
                }
            }

            return dicQueryResults;
        }


        public void LearnWord(string hanyu, string pinyin)
        {
            // The length is counted in UTF-16 code units, so a character outside the Basic
            // Multilingual Plane counts as two.
            int len = hanyu.Length;

            StringBuilder strHan = new StringBuilder();

            strHan.Append(hanyu);

            StringBuilder strPy = new StringBuilder();

            strPy.Append(pinyin);

            LearnWord(strHan, strPy, len);
        }

        /// <summary>
        /// Asks for candidates that can follow hanyu. The hanzi length goes in as the candidate
        /// count and maxResults as the size; results are parsed the same way as in
        /// GetCandidateList.
        /// </summary>
        public Dictionary<string, string> GetCandidateAssociate(string hanyu, string pinyin, int maxResults)
        {
            Dictionary<string, string> dicQueryResults = new Dictionary<string, string>();

            StringBuilder strPinyin = new StringBuilder();
            strPinyin.Append(pinyin);

            StringBuilder strHanZi = new StringBuilder();
            strHanZi.Append(hanyu);

            int len = hanyu.Length;

            string[] candyList = GetAssociate(strHanZi, strPinyin, len, maxResults);

            if (candyList.Length == 0) return dicQueryResults;

            string pinyin2, hanzi;
            foreach (string s in candyList)
            {
                if (s != null)
                {
                    hanzi = GetHan(s);
                    pinyin2 = GetPy(s);
                    dicQueryResults.Add(hanzi, pinyin2);
                }
            }

            return dicQueryResults;
        }



        #endregion

        #region Validate Pinyin input

        /// <summary>
        /// Counts apostrophes by searching again just past each hit, e.g. "ni'hao'" gives 2.
        /// </summary>
        private int CountSplit(string strOriginal)
        {
            int intCount = 0;
            int intPosition = 0;
            while (true)
            {
                int intTemp = strOriginal.IndexOf("'", intPosition);
                if (intTemp == -1)
                {
                    break;
                }
                intCount++;
                intPosition = intTemp + 1;
            }
            return intCount;
        }

        /// <summary>
        /// The last character is taken as the newly typed key and the rest as the text so far. An
        /// empty string makes the Substring calls throw.
        /// </summary>
        public string validPY(string strOriginal)
        {
            string strSource, strAdd, strInput;
            int lasts = 0;
            strAdd = strOriginal.Substring(strOriginal.Length - 1, 1);
            strSource = strOriginal.Substring(0, strOriginal.Length - 1);
            string strTemp = strSource.Replace("'", "");
            // Once the text so far has 9 or more apostrophes or 47 or more characters, the new key
            // is dropped and the old text is returned.
            if (strSource.Length - strTemp.Length >= 9 || strSource.Length >= 47)
            {
                return strSource;
            }
            if (Char.IsLetter(Convert.ToChar(strAdd)) && strSource.Length > 0)
            {
                // Only the segment after the last apostrophe plus the new letter is tested as a
                // possible syllable.
                lasts = strSource.LastIndexOf("'");
                if (lasts == -1)
                {
                    strInput = strSource + strAdd;
                }
                else
                {
                    strInput = strSource.Substring(lasts + 1, strSource.Length - lasts - 1) + strAdd;
                }
                // reg.IndexOf is a substring search, so a partial syllable such as "zhon" still
                // matches. The text so far "ni" plus key "h" gives "nih", which is not found, so
                // it becomes "ni'" and then "ni'h". The check on lasts avoids a second apostrophe
                // when the text already ends in one.
                if (reg.IndexOf(strInput.ToLower()) == -1 && lasts != (strSource.Length - 1))
                {
                    strSource = strSource + "'";
                }
            }
            strSource = strSource + strAdd;
            // Collapses a doubled separator, e.g. "ni'" followed by a typed "'" gives "ni''",
            // which becomes "ni'".
            strSource = strSource.Replace("''", "'");
            return strSource;
        }

        #region "pinyin syllable index"

        /// <summary>
        /// Syllables are written without tone marks and separated by apostrophes, with "v" standing
        /// for ü, as in "lv" and "nv". validPY only uses the string for substring lookups.
        /// </summary>
        string reg = "a'ai'an'ang'ao'ba'bai'ban'bang'bao'bei'ben'beng'bi'bian'biao'bie'bin'bing'bo'bu'ca'cai'" +
    "can'cang'cao'ce'ceng'cha'chai'chan'chang'chao'che'chen'cheng'chi'chong'chou'chu'chuai'chuan'chuang'" +
    "chui'chun'chuo'ci'cong'cou'cu'cuan'cui'cun'cuo'da'dai'dan'dang'dao'de'deng'di'dian'diao'die'ding'diu'" +
    "dong'dou'du'duan'dui'dun'duo'e'en'er'fa'fan'fang'fei'fen'feng'fo'fou'fu'ga'gai'gan'gang'gao'" +
    "ge'gei'gen'geng'gong'gou'gu'gua'guai'guan'guang'gui'gun'guo'ha'hai'han'hang'hao'he'hei'hen'heng'" +
    "hong'hou'hu'hua'huai'huan'huang'hui'hun'huo'ji'jia'jian'jiang'jiao'jie'jin'jing'jiong'jiu'ju'juan'" +
    "jue'jun'ka'kai'kan'kang'kao'ke'ken'keng'kong'kou'ku'kua'kuai'kuan'kuang'kui'kun'kuo'la'lai'lan'lang'" +
    "lao'le'lei'leng'li'lia'lian'liang'liao'lie'lin'ling'liu'long'lou'lu'lv'luan'lue'lun'luo'ma'mai'man'" +
    "mang'mao'me'mei'men'meng'mi'mian'miao'mie'min'ming'miu'mo'mou'mu'na'nai'nan'nang'nao'ne'nei'nen'" +
    "neng'ni'nian'niang'niao'nie'nin'ning'niu'nong'nu'nv'nuan'nue'nuo'o'ou'pa'pai'pan'pang'pao'pei'pen'" +
    "peng'pi'pian'piao'pie'pin'ping'po'pu'qi'qia'qian'qiang'qiao'qie'qin'qing'qiong'qiu'qu'quan'que'qun'" +
    "ran'rang'rao're'ren'reng'ri'rong'rou'ru'ruan'rui'run'ruo'sa'sai'san'sang'sao'se'sen'seng'sha'shai'" +
    "shan'shang'shao'she'shen'sheng'shi'shou'shu'shua'shuai'shuan'shuang'shui'shun'shuo'si'song'sou'su'" +
    "suan'sui'sun'suo'ta'tai'tan'tang'tao'te'teng'ti'tian'tiao'tie'ting'tong'tou'tu'tuan'tui'tun'tuo'wa'" +
    "wai'wan'wang'wei'wen'weng'wo'wu'xi'xia'xian'xiang'xiao'xie'xin'xing'xiong'xiu'xu'xuan'xue'xun'ya'" +
    "yan'yang'yao'ye'yi'yin'ying'yo'yong'you'yu'yuan'yue'yun'za'zai'zan'zang'zao'ze'zei'zen'zeng'zha'" +
    "zhai'zhan'zhang'zhao'zhe'zhen'zheng'zhi'zhong'zhou'zhu'zhua'zhuai'zhuan'zhuang'zhui'zhun'zhuo'zi'" +
    "zong'zou'zu'zuan'zui'zun'zuo'";
        #endregion
        #endregion
    }
}
