using System;
using System.Text;
using PELTELOR.ElreVia.LanguageModelUtilities;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.NWLEditor
{
    public class InlineAutoFormat
    {
        public InlineAutoFormat()
        {
        }

        public string Perform(string stText)
        {
            // Returned as is when auto-format is off, or when scanning throws, since the empty
            // catch below leaves stResult untouched.
            string stResult = stText;
            StringBuilder sb = new StringBuilder();
            if (SmartCodingOptionsHelper.EnableAutoFormat)
            {
                try
                {
                    IScanner scanner = APEnvironment.LanguageModelMgr.CreateScanner(stText, true, true, true, true);
                    IToken token;
                    // The output is rebuilt purely from the scanned token texts in order, so only
                    // the case branches below change anything.
                    while (scanner.GetNext(out token) != TokenType.NIL)
                    {
                        string stTokenText = scanner.GetTokenText(token);
                        switch (token.Type)
                        {
                            case TokenType.Operator:
                            case TokenType.Keyword:
                            case TokenType.DateVal:
                            case TokenType.DTVal:
                            case TokenType.IntVal:
                            case TokenType.RealVal:
                            case TokenType.TODVal:
                            case TokenType.TimeVal:
                            case TokenType.Note:
                            case TokenType.CodeArea:
                            case TokenType.ErrorKeyWord:
                                // Uppercasing uses the invariant culture, so a Keyword token
                                // scanned as 'abc' is written as 'ABC' whatever the user's locale.
                                sb.Append(stTokenText.ToUpperInvariant());
                                break;
                            case TokenType.Pragma2:
                                {
                                    bool bAttributeFormat = stTokenText.EndsWith("}");
                                    IToken tokenAttrib;
                                    TokenType typeAttrib;
                                    while (((typeAttrib = scanner.GetNext(out tokenAttrib)) != TokenType.NIL) && ((tokenAttrib.Type == TokenType.Pragma2) || (tokenAttrib.Type == TokenType.Pragma)) && !bAttributeFormat)
                                    {
                                        token = tokenAttrib;
                                        string stTokenAttribText = scanner.GetTokenText(token);
                                        bAttributeFormat = stTokenAttribText == "}";
                                        stTokenText += stTokenAttribText;
                                    }
                                    bool bRemovePragma = false;
                                    bool bUpperCaseAll = false;
                                    if (stTokenText.StartsWith("{") && stTokenText.Substring(1).Trim().StartsWith("attribute", StringComparison.OrdinalIgnoreCase))
                                        bRemovePragma = true;
                                    
                                    // The pragma text, including the continuation tokens and
                                    // stripped of its braces, is rescanned here.
                                    string stPragmaText = stTokenText.Trim(new char[] { '{', '}' });

                                    if (!string.IsNullOrEmpty(stPragmaText))
                                    {
                                        StringBuilder sbPragma = new StringBuilder();
                                        bool bAfterPragmaKeyword = false;
                                        bool bInString = false;
                                        if (!bUpperCaseAll)
                                            sbPragma.Append('{');
                                        IScanner scannerPragma = APEnvironment.LanguageModelMgr.CreateScanner(stPragmaText, true, true, true, true);
                                        IToken tokenPragma;
                                        while (scannerPragma.GetNext(out tokenPragma) != TokenType.NIL)
                                        {
                                            string stPragmaTokenText = scannerPragma.GetTokenText(tokenPragma);
                                            switch (tokenPragma.Type)
                                            {
                                                case TokenType.Keyword:
                                                case TokenType.DateVal:
                                                case TokenType.DTVal:
                                                case TokenType.IntVal:
                                                case TokenType.RealVal:
                                                case TokenType.TODVal:
                                                case TokenType.TimeVal:
                                                case TokenType.Note:
                                                case TokenType.CodeArea:
                                                case TokenType.ErrorKeyWord:
                                                    sbPragma.Append(stPragmaTokenText.ToUpperInvariant());
                                                    break;
                                                case TokenType.Operator:
                                                    if (bAfterPragmaKeyword && (scannerPragma.GetOperator(tokenPragma) == ScannerOperator.Apostrophe))
                                                        bInString = true;
                                                    else if (bInString && (scannerPragma.GetOperator(tokenPragma) == ScannerOperator.Quotation))
                                                        bInString = false;
                                                    if (bInString)
                                                        sbPragma.Append(stPragmaTokenText);
                                                    else
                                                        sbPragma.Append(stPragmaTokenText.ToUpperInvariant());
                                                    break;
                                                case TokenType.Pragma:
                                                    if (TokenMarker.IsPragmaKeyword(stPragmaTokenText))
                                                    {
                                                        bAfterPragmaKeyword = true;
                                                        sbPragma.Append(stPragmaTokenText.ToLowerInvariant());
                                                    }
                                                    else
                                                        sbPragma.Append(stPragmaTokenText);
                                                    break;
                                                default:
                                                    sbPragma.Append(stPragmaTokenText);
                                                    break;
                                            }
                                        }

                                        if ((!bRemovePragma && !bUpperCaseAll) || bAttributeFormat)
                                            sbPragma.Append('}');
                                        string stPragma = sbPragma.ToString();
                                        sb.Append(stPragma);
                                    }

                                    // The token that ended the loop is scanned again by the main loop.
                                    if (typeAttrib != TokenType.NIL)
                                        scanner.SetPosition(tokenAttrib);

                                    break;
                                }
                            default:
                                sb.Append(stTokenText);
                                break;
                        }

                    }
                    stResult = sb.ToString();
                }
                catch { }
            }

            return stResult;
        }
    }
}
