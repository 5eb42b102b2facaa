<?xml version="1.0" encoding="utf-8"?>
<!-- The master's settings and their rules as CSV. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:include href="common.xslt"/>
  <xsl:output method="text" encoding="utf-8"/>
  <xsl:param name="outputdate"/>
  <xsl:param name="mastername"/>
  <xsl:param name="modified"/>
  <xsl:param name="created"/>

  <xsl:template match="/">
    <xsl:value-of select="concat('出力日時,', $outputdate, '&#13;&#10;')"/>
    <xsl:value-of select="concat('マスター設定デバイス名,', $mastername, '&#13;&#10;')"/>
    <xsl:value-of select="concat('最終更新日時,', $modified, '&#13;&#10;')"/>
    <xsl:value-of select="concat('作成日時,', $created, '&#13;&#10;&#13;&#10;')"/>
    <xsl:text>項目,値,ルール,比較文字列,重複チェック,比較方法,兄弟要素,既定値&#13;&#10;</xsl:text>
    <xsl:for-each select="/Root//*[@rule or @unique or @method]">
      <xsl:call-template name="path"/>
      <xsl:call-template name="cells"><xsl:with-param name="nodes" select="."/></xsl:call-template>
      <xsl:call-template name="cells"><xsl:with-param name="nodes" select="@rule"/></xsl:call-template>
      <xsl:call-template name="cells"><xsl:with-param name="nodes" select="@compare"/></xsl:call-template>
      <xsl:call-template name="cells"><xsl:with-param name="nodes" select="@unique"/></xsl:call-template>
      <xsl:call-template name="cells"><xsl:with-param name="nodes" select="@method"/></xsl:call-template>
      <xsl:call-template name="cells"><xsl:with-param name="nodes" select="@sibling"/></xsl:call-template>
      <xsl:call-template name="cells"><xsl:with-param name="nodes" select="@default"/></xsl:call-template>
      <xsl:text>&#13;&#10;</xsl:text>
    </xsl:for-each>
  </xsl:template>
</xsl:stylesheet>
