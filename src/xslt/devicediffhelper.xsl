<?xml version="1.0" encoding="utf-8"?>
<!-- The compared settings of a device (Diff.xsl's output): its value, the master's, the result. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:include href="common.xslt"/>
  <xsl:output method="html" encoding="utf-8"/>

  <xsl:template match="/">
    <table class="list">
      <tr><th>項目</th><th>デバイスの値</th><th>マスターの値</th><th>結果</th></tr>
      <xsl:for-each select="//*[@match or @unique]">
        <tr>
          <td><xsl:call-template name="path"/></td>
          <td><xsl:value-of select="."/></td>
          <td><xsl:value-of select="@master"/></td>
          <td><xsl:call-template name="result"/></td>
        </tr>
      </xsl:for-each>
    </table>
  </xsl:template>
</xsl:stylesheet>
